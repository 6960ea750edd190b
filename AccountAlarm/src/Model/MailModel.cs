using System.Collections.Generic;

namespace AccountAlarm.Model
{
    /// <summary>
    /// A watched address and the hashes of the breaches the user ignores for it, as stored.
    /// </summary>
    public class MailModel
    {
        public MailModel(string email)
        {
            Email = email;
        }

        public string Email { get; }

        public List<int> IgnoredBreaches { get; set; } = new List<int>();

        public void AddBreachIgnore(int hash)
        {
            if (!IgnoredBreaches.Contains(hash))
                IgnoredBreaches.Add(hash);
        }

        public void RemoveBreachIgnore(int hash)
        {
            IgnoredBreaches.Remove(hash);
        }
    }
}
