/*
 * Runs one repeating breach lookup per email address on a background task, and lets callers stop
 * those lookups one at a time or all at once. Scanner is a lazily created singleton, and a static
 * list links each address to the CancellationTokenSource of its task. AddMailToScan registers an
 * address and starts CheckMail. CheckMail queries HaveIBeenPwnedAccess, strips HTML from each
 * breach description, sends the address and its results through Statusreporter, then waits eight
 * hours before the next pass. Statusreporter must be set before a lookup returns a result.
 */
using AbLog.Commons.Interfaces;
using AccountAlarm.Common.Global;
using AccountAlarm.Common.Model;
using AccountAlarm.HaveIBeenPwnedApi;
using AccountAlarm.HaveIBeenPwnedApi.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AccountAlarm.EmailScanner
{
    public class Scanner
    {
        private static readonly object _scannerLock = new object();
        /// <summary>
        /// AddMailToScan fills this list and the cancel methods empty it; it is created together
        /// with the singleton inside Instance.
        /// </summary>
        private static List<Tuple<string, CancellationTokenSource>> _tokens;
        private static Scanner _instance;
        public IProgress<Tuple<string, List<HaveIBeenPwnedModel>>> Statusreporter { get; set; }

        public static Scanner Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_scannerLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new Scanner();
                            _tokens = new List<Tuple<string, CancellationTokenSource>>();
                        }
                    }

                }

                return _instance;
            }
        }

        public async Task AddMailToScan(IAbLog log, string mail)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken ct = cancellationTokenSource.Token;
            _tokens.Add(new Tuple<string, CancellationTokenSource>(mail, cancellationTokenSource));
            log.Info("Creating new task");
            // StartNew with an async lambda yields a nested task, so this await finishes once
            // CheckMail reaches its first await, not when the scan loop ends.
            await Task.Factory.StartNew(() => CheckMail(log, mail, ct), ct);
        }

        public void CancelTaskByMail(string mail)
        {
            // Only the first entry for this address is cancelled and removed, so an address added
            // twice keeps its second scan running.
            Tuple<string, CancellationTokenSource> token = _tokens.Find(x => x.Item1 == mail);
            if (token != null)
            {
                token.Item2.Cancel();
                _tokens.Remove(token);
            }
        }

        public void CancelAllTasks()
        {
            if (_tokens.Count > 0)
            {
                foreach (Tuple<string, CancellationTokenSource> item in _tokens)
                {
                    Console.WriteLine(@"cancel Token now");
                    item.Item2.Cancel();
                }
                // The list is cleared after the loop because removing entries while foreach
                // enumerates it would throw.
                _tokens.RemoveRange(0, _tokens.Count);
                Console.WriteLine(@"tokens has " + _tokens.Count + @" elements");
            }
        }

        public async Task CheckMail(IAbLog log, string mailToCheck, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                log.Info("Check Email: " + mailToCheck);
                List<HaveIBeenPwnedModel> model = new List<HaveIBeenPwnedModel>();
                try
                {
                    model = HaveIBeenPwnedAccess.Instance.GetResultsForMail(mailToCheck);
                }
                catch (NoInternetException)
                {
                    log.Info("CheckMail #1");
                    model = null;
                }
                catch (TooManyRequestsException)
                {
                    // If the Access Limit is reached, cooldown 10s
                    log.Info("CheckMail #2");
                    // Cancelling during this pause or the eight-hour one makes Task.Delay throw,
                    // which ends CheckMail as cancelled.
                    await Task.Delay(10000, token);
                    // Retry with the next pass of this loop.
                    continue;
                }
                catch (NotFoundException)
                {
                    // model is still the empty list here, so an unknown address is reported with
                    // no breaches.
                    log.Info("CheckMail #3");
                }
                catch (Exception e)
                {
                    log.Error("CheckMail #4", e);
                    // A failed lookup is not reported as a clean result either.
                    model = null;
                }
                // A null model means the lookup failed, so nothing is reported for this pass.
                if (model != null)
                {
                    foreach (HaveIBeenPwnedModel hibpm in model)
                    {
                        hibpm.Description = HtmlStrip.StripHtml(hibpm.Description);
                    }

                    Statusreporter.Report(new Tuple<string, List<HaveIBeenPwnedModel>>(mailToCheck, model));
                }
                await Task.Delay(new TimeSpan(8, 0, 0), token);
            }
        }

        public async void CheckAllMails(IAbLog log, List<MailCheckModel> userMails)
        {
            foreach (MailCheckModel item in userMails)
            {
                if (!string.IsNullOrWhiteSpace(item.EMail))
                {
                    await AddMailToScan(log, item.EMail);
                    // This blocks the thread running the loop for three seconds between scan
                    // starts, which spaces out the first lookups of consecutive addresses.
                    Thread.Sleep(3000);
                }
            }
        }
    }
}
