/*
 * Runs the scanner and the breach access against StandIn, a local server whose breachedaccount
 * answers 429 when requests come less than 1.5 seconds apart. Tests therefore call AwaitRateLimit
 * before a lookup that must succeed. Scanner reports are gathered in a blocking collection, so
 * tests wait for them with timeouts. Tests that change ACCOUNTALARM_API_V2_URL, which is shared by
 * the whole process, set it back in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AccountAlarm.Common.Global;
using AccountAlarm.Common.Logger;
using AccountAlarm.Common.Model;
using AccountAlarm.EmailScanner;
using AccountAlarm.HaveIBeenPwnedApi;
using AccountAlarm.HaveIBeenPwnedApi.Exceptions;
using Xunit;

namespace AccountAlarmTests
{
    public class LibraryTests
    {
        /// <summary>
        /// TryTake with a timeout lets a test wait for a report, or prove that none came.
        /// </summary>
        private readonly BlockingCollection<Tuple<string, List<HaveIBeenPwnedModel>>> _reports =
            new BlockingCollection<Tuple<string, List<HaveIBeenPwnedModel>>>();

        public LibraryTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            StandIn.Start();
            // Scanner is one shared instance; each test replaces its reporter so reports reach
            // that test's collection.
            Scanner.Instance.Statusreporter = new Progress<Tuple<string, List<HaveIBeenPwnedModel>>>(_reports.Add);
        }

        [Fact]
        public void AccessGetsBreachesOfAnAddressThenTooManyRequestsThenNotFound()
        {
            StandIn.AwaitRateLimit();
            Assert.Equal(new[] { "Pixelhaus", "Fernweh Travel" }, HaveIBeenPwnedAccess.Instance.GetResultsForMail("alice@example.com").Select(x => x.Title));
            // Sent right after the first lookup, inside the 1.5 second gap, so the server answers
            // 429 before looking the address up.
            Assert.Throws<TooManyRequestsException>(() => HaveIBeenPwnedAccess.Instance.GetResultsForMail("nobody@example.com"));
            StandIn.AwaitRateLimit();
            // After the wait, an address the server doesn't know gives 404, which becomes
            // NotFoundException.
            Assert.Throws<NotFoundException>(() => HaveIBeenPwnedAccess.Instance.GetResultsForMail("nobody@example.com"));
        }

        [Fact]
        public void AccessWithNoServerListeningThrowsNoInternet()
        {
            // Nothing listens on port 1, so the connection is refused.
            Environment.SetEnvironmentVariable("ACCOUNTALARM_API_V2_URL", "http://127.0.0.1:1/api/v2/");
            try
            {
                Assert.Throws<NoInternetException>(() => HaveIBeenPwnedAccess.Instance.GetResultsForMail("alice@example.com"));
            }
            finally
            {
                // Put back even when the assertion fails, so later tests reach StandIn.
                Environment.SetEnvironmentVariable("ACCOUNTALARM_API_V2_URL", StandIn.Url + "api/v2/");
            }
        }

        [Fact]
        public void AccessGetsAllBreachesOldestFirst()
        {
            var breaches = HaveIBeenPwnedAccess.Instance.GetAllBreaches();

            Assert.Equal(new[] { "Pixelhaus", "Fernweh Travel", "Kettlebell Club" }, breaches.Select(x => x.Title));
        }

        [Fact]
        public void ScannerChecksAllMailsAndReportsBreachesStrippedOfHtml()
        {
            StandIn.AwaitRateLimit();
            // The asserts below expect the reports in list order.
            Scanner.Instance.CheckAllMails(AccountAlarmLogger.Instance, new List<MailCheckModel> { new MailCheckModel("alice@example.com"), new MailCheckModel("nobody@example.com") });
            try
            {
                // Each report may take up to ten seconds.
                Assert.True(_reports.TryTake(out var first, 10000));
                Assert.True(_reports.TryTake(out var second, 10000));

                Assert.Equal("alice@example.com", first.Item1);
                // The description must come with its HTML removed.
                Assert.Equal("In March 2019, the photo forum Pixelhaus lost its user table with salted passwords.", first.Item2[0].Description);
                Assert.Equal("nobody@example.com", second.Item1);
                // An address in no breach still gives a report, with an empty list.
                Assert.Empty(second.Item2);
            }
            finally
            {
                Scanner.Instance.CancelAllTasks();
            }
        }

        [Fact]
        public async Task ScannerReportsNothingWhenTheLookupFails()
        {
            // The translation path answers with an object, not a list of breaches.
            Environment.SetEnvironmentVariable("ACCOUNTALARM_API_V2_URL", StandIn.Url + "translate?mail=");
            try
            {
                await Scanner.Instance.AddMailToScan(AccountAlarmLogger.Instance, "alice@example.com");
                // A failed lookup must send no report at all within three seconds.
                Assert.False(_reports.TryTake(out _, 3000));
            }
            finally
            {
                Scanner.Instance.CancelAllTasks();
                Environment.SetEnvironmentVariable("ACCOUNTALARM_API_V2_URL", StandIn.Url + "api/v2/");
            }
        }

        [Fact]
        public async Task ScannerCoolsDownOnTooManyRequestsAndStopsWhenCancelled()
        {
            StandIn.AwaitRateLimit();
            // This lookup marks the server's last request, so both scans' first requests come too
            // soon and get 429.
            HaveIBeenPwnedAccess.Instance.GetResultsForMail("alice@example.com");
            // Both checks get 429 and cool down; alice's would check again first, had its cancel not stopped it.
            await Scanner.Instance.AddMailToScan(AccountAlarmLogger.Instance, "alice@example.com");
            // The delay makes alice's request, and so its 429, come first.
            await Task.Delay(500);
            await Scanner.Instance.AddMailToScan(AccountAlarmLogger.Instance, "bob@example.com");
            // With alice cancelled, the first report within 15 seconds has to be bob's.
            Scanner.Instance.CancelTaskByMail("alice@example.com");
            try
            {
                Assert.True(_reports.TryTake(out var report, 15000));
                Assert.Equal("bob@example.com", report.Item1);
            }
            finally
            {
                Scanner.Instance.CancelAllTasks();
            }
        }

        [Fact]
        public void HtmlStripRemovesTagsAndQuotes()
        {
            // Tags are removed and the &quot; entities are dropped, not turned into quote marks.
            Assert.Equal("a bold move", HtmlStrip.StripHtml("<p>a <b>bold</b> &quot;move&quot;</p>"));
        }

        [Fact]
        public void UnignoredBreachesCountsOnlyBreachesNotIgnored()
        {
            var model = new MailCheckModel("alice@example.com");
            model.Breaches.Add(new HaveIBeenPwnedModel { IgnoreEntry = true });
            model.Breaches.Add(new HaveIBeenPwnedModel());

            // Only the entry with IgnoreEntry false counts.
            Assert.Equal(1, model.UnignoredBreaches);
        }

        [Fact]
        public void LoggerAppendsEachEntryWithItsLevel()
        {
            AccountAlarmLogger.Instance.Error("Check failed", new InvalidOperationException("boom"));

            // Contains is used because the log file keeps earlier entries and each call appends.
            Assert.Contains("ERROR Check failed: System.InvalidOperationException: boom", File.ReadAllText(AccountAlarmLogger.LogFile));
        }
    }
}
