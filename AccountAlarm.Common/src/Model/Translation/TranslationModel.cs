/*
 * Pairs a translation response's meta status with its data; RootObject is empty.
 */
namespace AccountAlarm.Common.Model.Translation
{
    public class TranslationModel
    {
        public Meta meta { get; set; }
        public Data data { get; set; }
    }

    public class RootObject
    {
    }
}
