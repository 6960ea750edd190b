/*
 * Holds one email address with its breach list, which starts empty, and a download flag;
 * UnignoredBreaches counts the entries whose IgnoreEntry is false.
 */
using System.Collections.Generic;
using System.Linq;

namespace AccountAlarm.Common.Model
{
    public class MailCheckModel
    {
        public MailCheckModel(string email)
        {
            EMail = email;
            Breaches = new List<HaveIBeenPwnedModel>();
        }

        public string EMail { get; set; }

        public bool DownloadDone { get; set; }

        public List<HaveIBeenPwnedModel> Breaches { get; set; }

        public int UnignoredBreaches { get => Breaches.Count(x => x.IgnoreEntry == false); }
    }
}
