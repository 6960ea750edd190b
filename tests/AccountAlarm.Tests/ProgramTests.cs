using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AbDefault;
using AbLanguage.Model;
using AccountAlarm.Common.Logger;
using AccountAlarm.Helper;
using AccountAlarm.Model;
using AccountAlarm.Model.Exceptions;
using AccountAlarm.Model.HaveIBeenPwned;
using AccountAlarm.Model.Storage;
using AccountAlarm.ViewModel.ViewModels;
using Xunit;
using static AccountAlarm.Model.DataCategoryEnum;

namespace AccountAlarmTests
{
    public class ProgramTests
    {
        public ProgramTests()
        {
            // Start has an empty body; touching it runs StandIn's static constructor once, so the
            // server, environment variables and logger are ready before any test body.
            StandIn.Start();
        }

        private static HaveIBeenPwnedDtoV2 Breach(string name, string description, string dataClass) =>
            new HaveIBeenPwnedDtoV2 { Name = name, Title = name, Description = description, DataClasses = new List<string> { dataClass } };

        /// <summary>
        /// Reads in a fresh application domain, as a restarted program does.
        /// </summary>
        private static T AfterRestart<T>(Func<T> read)
        {
            // The new domain gets the same setup, but none of the current domain's static state.
            // It still reads the same storage folder, because XDG_CONFIG_HOME is a process-wide
            // environment variable.
            AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The delegate and its result cross the domain boundary only through SetData and
                // GetData, so both must be values that can be passed between domains.
                domain.SetData("read", read);
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("result", ((Func<T>) AppDomain.CurrentDomain.GetData("read"))()));
                return (T) domain.GetData("result");
            }
            finally
            {
                // Unloading in finally also drops the domain when the read throws, so domains
                // don't pile up over the run.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ApiGetsBreachesOfAnAddressThenTooManyRequestsThenNotFound()
        {
            // The order matters: the first request is clear of the limit, the second comes within
            // 1.5 s and gets 429, and only after a second wait does the unknown address give
            // NotFound.
            StandIn.AwaitRateLimit();
            Assert.Equal(new[] { "Pixelhaus", "FernwehTravel" }, HaveIBeenPwnedApi.GetBreachesForMail(AbstractApplication.Log, "alice@example.com").Select(x => x.Name));
            Assert.Throws<TooManyRequestsException>(() => HaveIBeenPwnedApi.GetBreachesForMail(AbstractApplication.Log, "nobody@example.com"));
            StandIn.AwaitRateLimit();
            Assert.Throws<NotFoundException>(() => HaveIBeenPwnedApi.GetBreachesForMail(AbstractApplication.Log, "nobody@example.com"));
        }

        [Fact]
        public async Task ApiGetsAllBreaches()
        {
            List<HaveIBeenPwnedDtoV2> breaches = await HaveIBeenPwnedApi.GetAllBreaches();

            Assert.Equal(new[] { "KettlebellClub", "Pixelhaus", "FernwehTravel" }, breaches.Select(x => x.Name));
            Assert.Equal(1766000, breaches.Sum(x => x.PwnCount));
        }

        [Fact]
        public void PasswordCountIsFoundInTheRangeOfItsHashPrefix()
        {
            string hash = GeneralHelper.GetPasswordHash("password");

            Assert.Equal("5BAA61E4C9B93F3F0682250B6CF8331B7EE68FD8", hash);
            // Only the first five characters are sent; the answer pairs each remaining
            // 35-character suffix with a count after a colon, so the test looks for this hash's
            // suffix with its count.
            Assert.Contains(hash.Substring(5) + ":3861493", HaveIBeenPwnedApi.GetPasswordsForHash(hash.Substring(0, 5)));
        }

        [Fact]
        public async Task ScanCoolsDownOnTooManyRequestsThenFillsTheAddressUntilCancelled()
        {
            var mail = new MailViewModel(new MailModel("alice@example.com"));
            // The ignore is stored by the hash of the breach name and date before the scan, so the
            // scan must mark that breach as ignored when it loads it.
            mail.Model.AddBreachIgnore(HaveIBeenPwnedDtoV2.CalculateHashCode("Pixelhaus", new DateTime(2019, 3, 14)));
            StandIn.AwaitRateLimit();
            // This request for another address puts the limiter in its 1.5 s window, so the scan's
            // first request gets 429 and must cool down and retry.
            HaveIBeenPwnedApi.GetBreachesForMail(AbstractApplication.Log, "bob@example.com");

            Task scan = Scanner.Instance.InitializeScanForMail(AbstractApplication.Log, mail, true);
            // Polls up to 150 times 100 ms, so about 15 s in all, for the download to finish.
            for (int i = 0; i < 150 && !mail.DownloadDone; i++)
                await Task.Delay(100);

            Assert.Equal(new[] { true, false }, mail.Breaches.Select(x => x.IgnoreBreach));
            Assert.Equal(new List<DataCategoryEnum> { Username, Password, Email, Personal, Financial }, mail.DataCategories);
            // Only categories of the unignored breach remain here, while DataCategories still
            // holds those of both breaches.
            Assert.Equal(new List<DataCategoryEnum> { Email, Personal, Financial }, mail.UnignoredDataCategories);

            Scanner.Instance.CancelTaskByMail("alice@example.com");
            // The scan task keeps running after the address is filled; it ends as Canceled only
            // through CancelTaskByMail, and the wait is capped at 5 s.
            await Task.WhenAny(scan, Task.Delay(5000));
            Assert.True(scan.IsCanceled);
        }

        [Fact]
        public void IgnoreOneThenAllThenNoneUpdatesCategoriesAndWhatIsStored()
        {
            var mail = new MailViewModel(new MailModel("carol@example.com"));
            // The address is stored first, so that ignore commands have a stored entry to write
            // their hashes into.
            StorageHelper.SetEmailAddresses(new List<MailViewModel> { mail });
            var first = new BreachViewModel(mail, Breach("One", "", "Passwords"));
            var second = new BreachViewModel(mail, Breach("Two", "", "Names"));
            mail.Breaches = new List<BreachViewModel> { first, second };
            mail.DataCategories = new List<DataCategoryEnum> { Password, Personal };
            Func<List<int>> storedIgnores = () => StorageHelper.GetMailViewModels().Single(x => x.Email == "carol@example.com").IgnoredBreaches;

            first.TriggerIgnoreCommand.Execute(null);
            Assert.Equal(new List<DataCategoryEnum> { Personal }, mail.UnignoredDataCategories);
            // The stored ignore is the breach view model's GetHashCode, read back from disk in a
            // fresh domain.
            Assert.Equal(new[] { first.GetHashCode() }, AfterRestart(storedIgnores));

            mail.IgnoreAllAlarmsCommand.Execute(null);
            Assert.True(second.IgnoreBreach);
            Assert.Empty(mail.UnignoredDataCategories);
            Assert.Equal(new[] { first.GetHashCode(), second.GetHashCode() }, AfterRestart(storedIgnores));

            mail.UnignoreAllAlarmsCommand.Execute(null);
            Assert.False(first.IgnoreBreach);
            // Unignoring everything brings back both categories and clears the stored list.
            Assert.Equal(new List<DataCategoryEnum> { Password, Personal }, mail.UnignoredDataCategories);
            Assert.Empty(AfterRestart(storedIgnores));
        }

        [Fact]
        public void GlobalStatisticsAreThereAfterRestart()
        {
            StorageHelper.SetLastGlobalBreaches(new List<HaveIBeenPwnedDtoV2> { Breach("One", "", "Names") });
            StorageHelper.SetLastBreachTitle("one.example");
            StorageHelper.SetLastBreachDate(new DateTime(2024, 5, 1));

            // The three values are joined into one string, so a single cross-domain call checks
            // them all; the fixed date format keeps the check independent of culture.
            Assert.Equal("One one.example 2024-05-01", AfterRestart(() =>
                StorageHelper.GetLastGlobalBreaches().Single().Name + " " + StorageHelper.GetLastBreachTitle() + " " + StorageHelper.GetLastBreachDate().ToString("yyyy-MM-dd")));
        }

        [Fact]
        public async Task TranslateBreachesPutsInTheGermanTextAndKeepsTheOriginalOnAnError()
        {
            var mail = new MailViewModel(new MailModel("alice@example.com"));
            var translated = new BreachViewModel(mail, Breach("One", "<b>Names</b> leaked", "Names"));
            var failed = new BreachViewModel(mail, Breach("Two", "", "Names"));
            var changed = new List<string>();
            translated.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            await Scanner.TranslateBreaches(new List<BreachViewModel> { translated, failed }, mail);

            Assert.Equal("[de] Names leaked", translated.TranslatedDescription);
            Assert.Contains(nameof(BreachViewModel.TranslatedDescription), changed);
            Assert.Null(failed.TranslatedDescription);
            // The empty description is not translated; its value stays null and the failure is
            // only written to the log file.
            Assert.Contains("No text to translate", File.ReadAllText(AccountAlarmLogger.LogFile));
        }

        [Fact]
        public void SwitchingToGermanHidesTheOriginalDescription()
        {
            var breach = new BreachViewModel(new MailViewModel(new MailModel("alice@example.com")), Breach("One", "", "Names"));
            Assert.True(breach.ShowOriginalDescription);

            AbstractApplication.Language.Select(LanguageMeta.German);
            try
            {
                Assert.True(breach.IsGermanSelected);
                Assert.False(breach.ShowOriginalDescription);
            }
            finally
            {
                // The language is a shared global, so English is restored even if an assertion
                // fails; otherwise later tests, which run one after another, would run in German.
                AbstractApplication.Language.Select(LanguageMeta.English);
            }
        }

        [Fact]
        public async Task AccessCodeReachesTheService()
        {
            string code = GeneralHelper.GetHashCode("dave@example.com");

            await CobiInvitationApi.RequestAccessCode("dave@example.com", code, AbstractApplication.Log);

            Assert.Equal(code, StandIn.Server.AccessCodes["dave@example.com"]);
        }

        [Fact]
        public void AccessCodeIsSixDigitsAndTheSameForTheSameAddress()
        {
            string code = GeneralHelper.GetHashCode("alice@example.com");

            Assert.Matches("^[0-9]{6}$", code);
            Assert.Equal(code, GeneralHelper.GetHashCode("alice@example.com"));
            // One address always gives the same code, and these two addresses give different
            // codes.
            Assert.NotEqual(code, GeneralHelper.GetHashCode("bob@example.com"));
        }

        [Fact]
        public void ValidEmailNeedsOneAtNoSpaceAndADottedDomain()
        {
            Assert.True(GeneralHelper.IsValidEmail("alice@example.com"));
            Assert.False(GeneralHelper.IsValidEmail("alice.example.com"));
            Assert.False(GeneralHelper.IsValidEmail("alice smith@example.com"));
            Assert.False(GeneralHelper.IsValidEmail("alice@localhost"));
        }

        [Fact]
        public void DataCategoriesAreEachOnceHighestPriorityFirstAndUnknownIsDiverse()
        {
            // Five data classes give four categories, so at least two classes share one. Usernames
            // comes last in the input but first in the result, which shows the order is by
            // priority.
            Assert.Equal(new List<DataCategoryEnum> { Username, Password, Personal, Diverse },
                DataCategory.RetrieveDataCategories(new List<string> { "Names", "Passwords", "Dates of birth", "Spoken languages", "Usernames" }));
        }
    }
}
