/*
 * Lazily loads one StoredData object from AccountAlarm\storage.json under the application data
 * folder and keeps it in memory. Each setter applies its change to that object and then rewrites
 * the whole file, under the same lock as the first load. Getters read the in-memory object, so
 * they see every change made since start, written or not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AccountAlarm.Model.HaveIBeenPwned;
using AccountAlarm.ViewModel.ViewModels;
using Newtonsoft.Json;

namespace AccountAlarm.Model.Storage
{
    /// <summary>
    /// Keeps the watched addresses with their ignored breaches, and the last global breaches, in one JSON file in
    /// the user's application data folder. The file is read once; every change writes it anew.
    /// </summary>
    public static class StorageHelper
    {
        /// <summary>
        /// Guards both the first load and each save, so a save can't run against a second copy read
        /// at the same time.
        /// </summary>
        private static readonly object _lock = new object();
        private static StoredData _data;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AccountAlarm", "storage.json");

        private static StoredData Data
        {
            get
            {
                lock (_lock)
                {
                    // With no file, a new StoredData starts with an empty Mails list, null
                    // LastGlobalBreaches and title, and DateTime.MinValue as date.
                    if (_data == null)
                        _data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<StoredData>(File.ReadAllText(FilePath)) : new StoredData();
                    return _data;
                }
            }
        }

        private static void Save(Action<StoredData> change)
        {
            lock (_lock)
            {
                // The change is applied in memory before writing, so if the write throws, memory
                // holds the change but the file doesn't.
                change(Data);
                // Creates the AccountAlarm folder on the first save; it does nothing when the
                // folder exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));
            }
        }

        public static List<MailViewModel> GetMailViewModels() => Data.Mails.Select(mail => new MailViewModel(mail)).ToList();

        /// <summary>
        /// Replaces the whole list, so an address left out is dropped together with its ignored
        /// breaches.
        /// </summary>
        public static void SetEmailAddresses(List<MailViewModel> mailViewModels) => Save(data => data.Mails = mailViewModels.Select(x => x.Model).ToList());

        /// <summary>
        /// Stores the address's ignored breaches; an address no longer watched stays out.
        /// </summary>
        public static void UpdateEmailAddress(MailModel mail) => Save(data =>
        {
            // Matches the email exactly and case-sensitively.
            int index = data.Mails.FindIndex(x => x.Email == mail.Email);
            if (index >= 0)
                data.Mails[index] = mail;
        });

        public static IEnumerable<HaveIBeenPwnedDtoV2> GetLastGlobalBreaches() => Data.LastGlobalBreaches;

        /// <summary>
        /// ToList is run inside the lock, so the stored list is fixed at save time.
        /// </summary>
        public static void SetLastGlobalBreaches(IEnumerable<HaveIBeenPwnedDtoV2> breaches) => Save(data => data.LastGlobalBreaches = breaches.ToList());

        public static string GetLastBreachTitle() => Data.LastBreachTitle;

        public static void SetLastBreachTitle(string title) => Save(data => data.LastBreachTitle = title);

        public static DateTime GetLastBreachDate() => Data.LastBreachDate;

        public static void SetLastBreachDate(DateTime date) => Save(data => data.LastBreachDate = date);

        private class StoredData
        {
            public List<MailModel> Mails { get; set; } = new List<MailModel>();
            public List<HaveIBeenPwnedDtoV2> LastGlobalBreaches { get; set; }
            public string LastBreachTitle { get; set; }
            public DateTime LastBreachDate { get; set; }
        }
    }
}
