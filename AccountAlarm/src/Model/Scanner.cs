/*
 * Keeps one cancellation source per watched address in a list guarded by a lock.
 * InitializeScanForMail registers the address and starts CheckMail, which waits out a start delay
 * and then loops. Each pass fetches the breaches on a pool thread, turns them into view models on
 * the address, and waits eight hours. Cancelling the address's source ends the task with an
 * OperationCanceledException thrown from a delay or from Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AbDefault;
using AbLog.Commons.Interfaces;
using AccountAlarm.Common.Model.Translation;
using AccountAlarm.Model.Exceptions;
using AccountAlarm.Model.HaveIBeenPwned;
using AccountAlarm.ViewModel.ViewModels;
using RestSharp;

namespace AccountAlarm.Model
{
    /// <summary>
    /// Checks each watched address for breaches, then again every eight hours, until its check is cancelled.
    /// </summary>
    public class Scanner
    {
        private static readonly Lazy<Scanner> _instance = new Lazy<Scanner>(() => new Scanner());
        private static readonly TimeSpan _checkInterval = TimeSpan.FromHours(8);
        private static readonly TimeSpan _cooldown = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The gap between the first checks of the stored addresses started together, as the service allows one
        /// check per 1.5 s.
        /// </summary>
        private static readonly TimeSpan _startGap = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Pairs each address with its source. All access goes through lock (_tokens), as checks
        /// for different addresses may start on different threads.
        /// </summary>
        private readonly List<Tuple<string, CancellationTokenSource>> _tokens = new List<Tuple<string, CancellationTokenSource>>();

        private static string TranslationUrl => Environment.GetEnvironmentVariable("ACCOUNTALARM_TRANSLATION_URL") ?? "https://hackcheck.example/translate";

        public static Scanner Instance => _instance.Value;

        /// <summary>
        /// Starts checking the address: a new one at once, a stored one after those started before it. The task
        /// ends when CancelTaskByMail stops the check.
        /// </summary>
        public Task InitializeScanForMail(IAbLog log, MailViewModel mailViewModel, bool isNewMail)
        {
            var tokenSource = new CancellationTokenSource();
            TimeSpan delay;
            lock (_tokens)
            {
                // The count is read before the add, so stored addresses are staggered by position:
                // the first waits 0 s, and with two already listed the third waits 2 × 2 s = 4 s.
                delay = isNewMail ? TimeSpan.Zero : TimeSpan.FromTicks(_startGap.Ticks * _tokens.Count);
                _tokens.Add(Tuple.Create(mailViewModel.Email, tokenSource));
            }
            // The returned task does not finish when the first check is done; it runs until the
            // address is cancelled.
            return CheckMail(log, mailViewModel, delay, tokenSource.Token);
        }

        public void CancelTaskByMail(string mail)
        {
            lock (_tokens)
            {
                // Only the first entry for the address is cancelled and removed, so the same
                // address registered twice keeps one loop running.
                Tuple<string, CancellationTokenSource> token = _tokens.Find(x => x.Item1 == mail);
                if (token != null)
                {
                    token.Item2.Cancel();
                    _tokens.Remove(token);
                }
            }
        }

        private static async Task CheckMail(IAbLog log, MailViewModel mailViewModel, TimeSpan delay, CancellationToken token)
        {
            await Task.Delay(delay, token);
            while (true)
            {
                log.Info("Check Email: " + mailViewModel.Email);
                List<HaveIBeenPwnedDtoV2> breaches = null;
                try
                {
                    // The token only stops the call from starting; a request already under way
                    // runs to its end.
                    breaches = await Task.Run(() => HaveIBeenPwnedApi.GetBreachesForMail(log, mailViewModel.Email), token);
                }
                catch (NotFoundException)
                {
                    // A 404 means the address is in no breach, so an empty list is shown rather
                    // than keeping the old one.
                    breaches = new List<HaveIBeenPwnedDtoV2>();
                }
                catch (TooManyRequestsException)
                {
                    log.Info("Too many requests, cooling down: " + mailViewModel.Email);
                    await Task.Delay(_cooldown, token);
                    // Retries at once after the cooldown, without the eight-hour wait.
                    continue;
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    log.Error("Error while checking " + mailViewModel.Email, e);
                }

                // On any other error breaches stays null, so the last shown result is kept.
                if (breaches != null)
                    await SetBreaches(mailViewModel, breaches);
                await Task.Delay(_checkInterval, token);
            }
        }

        private static async Task SetBreaches(MailViewModel mailViewModel, List<HaveIBeenPwnedDtoV2> breaches)
        {
            // A breach is marked ignored when its hash is in the address's stored ignore list.
            List<BreachViewModel> breachViewModels = breaches
                .Select(breach => new BreachViewModel(mailViewModel, breach) { IgnoreBreach = mailViewModel.IgnoredBreaches.Contains(breach.GetHashCode()) })
                .ToList();
            // The old view models are disposed before the list is replaced.
            mailViewModel.Breaches.ForEach(breach => breach.Dispose());
            mailViewModel.Breaches = breachViewModels;
            mailViewModel.DataCategories = DataCategory.RetrieveDataCategories(breaches.SelectMany(x => x.DataClasses).ToList());
            // Set only after breaches and categories are both assigned.
            mailViewModel.DownloadDone = true;
            // Translation runs after the untranslated data is already on the address.
            if (AbstractApplication.Language.IsGermanSelected)
                await TranslateBreaches(breachViewModels, mailViewModel);
        }

        /// <summary>
        /// Asks the translation service for each description in German. On an error the original stays and the
        /// error is logged.
        /// </summary>
        public static Task TranslateBreaches(List<BreachViewModel> breaches, MailViewModel mailViewModel)
        {
            return Task.Run(() =>
            {
                // One client serves all descriptions, which are sent one after another.
                var client = new RestClient(TranslationUrl);
                foreach (BreachViewModel breach in breaches)
                {
                    var request = new RestRequest(Method.POST);
                    request.AddParameter("text", breach.Description);
                    request.AddParameter("target", "de");
                    IRestResponse<TranslationModel> response = client.Execute<TranslationModel>(request);
                    TranslationModel reply = response.Data;
                    // A null reply, a missing meta or data part, or any status but 200 counts as
                    // failed.
                    if (reply?.meta?.status != 200 || reply.data == null)
                    {
                        // Without a meta part the transport error is logged; otherwise the
                        // service's two messages are.
                        AbstractApplication.Log.Error("Translation for " + mailViewModel.Email + " failed: "
                                                      + (reply?.meta == null ? response.ErrorMessage : reply.meta.errorMessage + " " + reply.meta.customerMessage));
                        continue;
                    }
                    breach.TranslatedDescription = reply.data.translatedText;
                    // Raises the change so a bound view picks up the new text.
                    breach.InvokePropertyChanged(nameof(BreachViewModel.TranslatedDescription));
                }
            });
        }
    }
}
