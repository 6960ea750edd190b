using System;

namespace AccountAlarm.Common.Model
{
    /// <summary>
    /// One breach record of the breach service. IgnoreEntry is the user's choice, not the service's.
    /// </summary>
    public class HaveIBeenPwnedModel
    {
        public string Title { get; set; }
        public string Domain { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Description { get; set; }
        public bool IgnoreEntry { get; set; }
    }
}
