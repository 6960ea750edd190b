/*
 * Holds a translation response's status code, error message and customer message.
 */
namespace AccountAlarm.Common.Model.Translation
{
    public class Meta
    {
        public int status { get; set; }
        public string errorMessage { get; set; }
        public string customerMessage { get; set; }
    }
}
