/*
 * Holds the translated text from a translation response.
 */
namespace AccountAlarm.Common.Model.Translation
{
    public class Data
    {
        public string translatedText { get; set; }
    }
}
