/*
 * Drives the main window of an account breach monitor: it keeps up to three watched email
 * addresses, global breach statistics and a password lookup, and exposes them to WPF bindings and
 * relay commands. The constructor loads the stored accounts and cached statistics, then starts a
 * background loop that about once a second rereads the stored breach list, updates the counters
 * and recolours the indicator bar until Dispose cancels it. Adding an address goes from a popup
 * through AddMailCommandLogic, which checks format, duplicates and the limit, then waits for a
 * code that ValidateCode compares with a hash of the address before the account is stored and
 * scanned. Password checks send only a hash prefix to the breach service on a worker task and post
 * the count back on the captured UI context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AbCommons.Commands;
using AbCommons.Extensions;
using AbCommons.ViewModels;
using AbDefault;
using AbLog.Commons.Interfaces;
using AccountAlarm.Helper;
using AccountAlarm.Model;
using AccountAlarm.Model.HaveIBeenPwned;
using AccountAlarm.Model.Storage;
using AccountAlarm.View.Views;
using Timer = System.Timers.Timer;

namespace AccountAlarm.ViewModel.ViewModels
{
    public class MainViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Cancelled by Dispose to end the RefreshData loop; the same token also aborts the loop's
        /// wait for the UI thread.
        /// </summary>
        private readonly CancellationTokenSource _refreshToken;
        /// <summary>
        /// The running RefreshData loop; Dispose waits on it so the loop has stopped before the
        /// token is disposed.
        /// </summary>
        private readonly Task _refreshTask;
        /// <summary>
        /// Checked before an add popup opens and again in AddMailCommandLogic; with == a count of 3
        /// blocks further adds.
        /// </summary>
        private const int MaxEmailAddresses = 3;
        /// <summary>
        /// Address awaiting its code: set by AddMailCommandLogic, read by ValidateCode, cleared on
        /// success or on cancel.
        /// </summary>
        private string _requestedEmail;
        private bool _checkNumberUserInputValid;
        private bool _isEmailValidation;
        private bool _isOpen;
        private bool _showAddEmailPopup;
        private bool _showEmailValidationPopup;
        private bool _showFirstEmailPopup;
        private bool _showPasswordCheckPopup;
        private bool _showPasswordCheckProgressBar;
        private bool _showPasswordCheckResult;
        private bool _loadingData;
        /// <summary>
        /// Starts true, so key presses in the password popup focus the PasswordBox rather than the
        /// plain TextBox until visibility is toggled.
        /// </summary>
        private bool _hidePassword = true;
        private int _affectedPages;
        /// <summary>
        /// Count of matches for the checked password: 0 when no line matched, -1 when the lookup
        /// failed.
        /// </summary>
        private int _passwordCheckResult;
        private long _affectedAccountsGlobal;
        private string _checkNumberUserInput;
        private string _lastBreachTitle;
        private string _uiTextHeadline;
        private DateTime _lastBreachDate;
        private SolidColorBrush _uiButtonColorBrush;
        private Style _indicatorBarStyle;
        private string _uiText;

        public ICommand AddNewMailCommand { get; set; }
        public ICommand ShowPasswordPopupCommand { get; set; }
        public ICommand CheckPasswordCommand { get; set; }
        public ICommand CloseDialogCommand { get; set; }
        public ICommand MailCodeCommand { get; set; }
        public ICommand ClosePopupCommand { get; set; }
        public ICommand CancelCodeValidationCommand { get; set; }
        public ICommand ValidateCodeCommand { get; set; }
        public ICommand SkipCodeMailingCommand { get; set; }
        public ICommand ChangePasswordVisibilityCommand { get; set; }


        /// <summary>
        /// Every item is subscribed to MailViewModel_PropertyChanged while in the list, through
        /// Init for stored items and AccountsChanged for later ones.
        /// </summary>
        public ObservableCollection<MailViewModel> AccountsToCheck { get; set; }
        public IEnumerable<HaveIBeenPwnedDtoV2> LastGlobalBreaches { get; set; }

        #region Databinding

        public int AffectedPages
        {
            get => _affectedPages;
            private set => SetProperty(ref _affectedPages, value);
        }

        public Style IndicatorBarStyle
        {
            get => _indicatorBarStyle;
            private set => SetProperty(ref _indicatorBarStyle, value);
        }

        public long AffectedAccountsGlobal
        {
            get => _affectedAccountsGlobal;
            private set => SetProperty(ref _affectedAccountsGlobal, value);
        }

        public string LastBreachTitle
        {
            get => _lastBreachTitle;
            set => SetProperty(ref _lastBreachTitle, value);
        }

        public string CheckNumberUserInput
        {
            get => _checkNumberUserInput;
            set => SetProperty(ref _checkNumberUserInput, value);
        }

        public bool CheckNumberUserInputValid
        {
            get => _checkNumberUserInputValid;
            set => SetProperty(ref _checkNumberUserInputValid, value);
        }

        public bool IsEmailValidation
        {
            get => _isEmailValidation;
            private set => SetProperty(ref _isEmailValidation, value);
        }

        public string UiTextHeadline
        {
            get => _uiTextHeadline;
            private set => SetProperty(ref _uiTextHeadline, value);
        }

        public SolidColorBrush UiButtonColorBrush
        {
            get => _uiButtonColorBrush;
            set => SetProperty(ref _uiButtonColorBrush, value);
        }

        public DateTime LastBreachDate
        {
            get => _lastBreachDate;
            private set => SetProperty(ref _lastBreachDate, value);
        }

        public bool ShowEmailValidationPopup
        {
            get => _showEmailValidationPopup;
            private set => SetProperty(ref _showEmailValidationPopup, value);
        }

        /// <summary>
        /// True from Init until the first refresh pass has run UpdateGlobalBreaches.
        /// </summary>
        public bool LoadingData
        {
            get => _loadingData;
            set => SetProperty(ref _loadingData, value);
        }

        public bool ShowPasswordCheckProgressBar
        {
            get => _showPasswordCheckProgressBar;
            set => SetProperty(ref _showPasswordCheckProgressBar, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public bool ShowAddEmailPopup
        {
            get => _showAddEmailPopup;
            set => SetProperty(ref _showAddEmailPopup, value);
        }

        public bool ShowFirstEmailPopup
        {
            get => _showFirstEmailPopup;
            set => SetProperty(ref _showFirstEmailPopup, value);
        }

        public bool ShowPasswordCheckPopup
        {
            get => _showPasswordCheckPopup;
            set => SetProperty(ref _showPasswordCheckPopup, value);
        }

        public bool ShowPasswordCheckResult
        {
            get => _showPasswordCheckResult;
            set => SetProperty(ref _showPasswordCheckResult, value);
        }

        public bool HidePassword
        {
            get => _hidePassword;
            set => SetProperty(ref _hidePassword, value);
        }
        public int PasswordCheckResult
        {
            get => _passwordCheckResult;
            set => SetProperty(ref _passwordCheckResult, value);
        }

        public string UiText
        {
            get => _uiText;
            set => SetProperty(ref _uiText, value);
        }

        #endregion


        /// <summary>
        /// Yields a leading space, the year, then the version in parentheses, as " &lt;year&gt;
        /// (&lt;version&gt;)".
        /// </summary>
        public string Version => " " + AbstractApplication.AppInformation.Year + " (" + AbstractApplication.AppInformation.Version + ")";

        /// <summary>
        /// Order matters: Init creates AccountsToCheck, and the refresh loop starts last because it
        /// reads AccountsToCheck and the stored statistics.
        /// </summary>
        public MainViewModel()
        {
            _refreshToken = new CancellationTokenSource();
            Init();
            InitCommands();
            InitGlobalStats();
            // The token passed here only keeps the task from starting if it is already cancelled;
            // the loop ends by polling IsCancellationRequested.
            _refreshTask = Task.Factory.StartNew(RefreshData, _refreshToken.Token);
        }

        #region Init

        private void Init()
        {
            LoadingData = true;
            // The handler sees items added or removed later; the stored ones are attached here.
            AccountsToCheck = new ObservableCollection<MailViewModel>(StorageHelper.GetMailViewModels());
            AccountsToCheck.CollectionChanged += AccountsChanged;
            foreach (MailViewModel mailViewModel in AccountsToCheck)
                mailViewModel.PropertyChanged += MailViewModel_PropertyChanged;
            // Breaches are retranslated whenever the user switches language.
            AbstractApplication.Language.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Acts only when German is selected: each account with any breach whose
        /// TranslatedDescription is null or empty is handed to the scanner for translation; other
        /// languages do nothing here.
        /// </summary>
        private void LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            if (AbstractApplication.Language.IsGermanSelected)
            {
                foreach (var account in AccountsToCheck.Where(x => x.Breaches.Any(y => String.IsNullOrEmpty(y.TranslatedDescription))))
                {
                    Scanner.TranslateBreaches(account.Breaches, account);
                }
            }
        }

        /// <summary>
        /// Keeps subscriptions in step with the collection, so removed accounts stop raising
        /// updates and added ones start.
        /// </summary>
        private void AccountsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (MailViewModel mailViewModel in e.OldItems)
                {
                    mailViewModel.PropertyChanged -= MailViewModel_PropertyChanged;
                }
            }

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (MailViewModel mailViewModel in e.NewItems)
                {
                    mailViewModel.PropertyChanged += MailViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change of any account is reported as a change of AccountsToCheck itself, so
        /// bindings on the whole list are re-evaluated.
        /// </summary>
        private void MailViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvokePropertyChanged(nameof(AccountsToCheck));
        }


        private void InitCommands()
        {
            ClosePopupCommand = new RelayCommand(ClosePopup);
            ShowPasswordPopupCommand = new RelayCommand(ShowPasswordPopup);
            CheckPasswordCommand = new RelayCommand(CheckPassword);
            AddNewMailCommand = new RelayCommand(AddNewMail);
            CloseDialogCommand = new RelayCommand(CloseDialog);
            SkipCodeMailingCommand = new RelayCommand(SkipCodeMailing);
            MailCodeCommand = new RelayCommand(MailCode);
            ValidateCodeCommand = new RelayCommand(ValidateCode);
            CancelCodeValidationCommand = new RelayCommand(CancelCodeValidation);
            ChangePasswordVisibilityCommand = new RelayCommand(ChangePasswordVisibility);
        }

        /// <summary>
        /// Fills the statistics from storage before the first refresh pass; a missing list becomes
        /// an empty one, so LastGlobalBreaches is not null afterwards.
        /// </summary>
        private void InitGlobalStats()
        {
            var lastBreaches = StorageHelper.GetLastGlobalBreaches();
            LastGlobalBreaches = lastBreaches == null ? new List<HaveIBeenPwnedDtoV2>() : new List<HaveIBeenPwnedDtoV2>(lastBreaches);
            LastBreachTitle = StorageHelper.GetLastBreachTitle();
            LastBreachDate = StorageHelper.GetLastBreachDate();
        }

        #endregion



        /// <summary>
        /// The parameter true opens the first-email popup, anything else the normal add popup; at
        /// the limit neither opens and the error box shows instead.
        /// </summary>
        public void AddNewMail(object obj)
        {
            if (AccountsToCheck.Count == MaxEmailAddresses)
            {
                ShowTooManyEmailsPopup();
                return;
            }

            if (obj is bool && (bool) obj)
            {
                ShowFirstEmailPopup = true;
            }
            else
            {
                ShowAddEmailPopup = true;
            }

            // Key presses are routed to Mw_PreviewKeyDown while a popup is open. CloseDialog
            // detaches the handler again; it is attached once, however the popup was closed.
            if (Application.Current.MainWindow is View.Windows.MainWindow mw)
            {
                mw.PreviewKeyDown -= Mw_PreviewKeyDown;
                mw.PreviewKeyDown += Mw_PreviewKeyDown;
            }
        }

        /// <summary>
        /// Opens the password popup and attaches the key handler, removed first so repeated opens
        /// keep a single subscription.
        /// </summary>
        public void ShowPasswordPopup(object obj)
        {
            ShowPasswordCheckPopup = true;

            if (Application.Current.MainWindow is View.Windows.MainWindow mw)
            {
                mw.PreviewKeyDown -= Mw_PreviewKeyDown;
                mw.PreviewKeyDown += Mw_PreviewKeyDown;
            }
        }

        /// <summary>
        /// The command parameter must be the TextBox holding the password; other parameters and
        /// blank or whitespace text are ignored.
        /// </summary>
        public void CheckPassword(object obj)
        {
            if(!(obj is TextBox textBox)) return;
            
            string password = textBox.Text;
            if (!string.IsNullOrWhiteSpace(password))
            {
                CheckPasswordCommandLogic(password);
            }
        }

        /// <summary>
        /// Hides all four popups at once, whichever was open; passing the MainView also empties its
        /// password boxes.
        /// </summary>
        public void CloseDialog(object obj)
        {
            ShowFirstEmailPopup = false;
            ShowAddEmailPopup = false;
            ShowPasswordCheckPopup = false;
            ShowPasswordCheckResult = false;

            if (obj is View.Views.MainView mainView)
            {
                mainView.ClearPasswordBoxes();
            }

            if (Application.Current.MainWindow is View.Windows.MainWindow mw)
            {
                mw.PreviewKeyDown -= Mw_PreviewKeyDown;
            }
        }

        /// <summary>
        /// Adds the address from the TextBox without asking for a mailed code, then closes the
        /// entry popups; the code popup still opens if the checks pass.
        /// </summary>
        public void SkipCodeMailing(object obj)
        {
            if (!(obj is TextBox textBox)) return;

            string newMail = textBox.Text;
            AddMailCommandLogic(newMail, true);
            ShowFirstEmailPopup = false;
            ShowAddEmailPopup = false;
        }

        /// <summary>
        /// Same as SkipCodeMailing, but an access code mail is requested first.
        /// </summary>
        public void MailCode(object obj)
        {
            if (!(obj is TextBox textBox)) return;

            string newMail = textBox.Text;
            AddMailCommandLogic(newMail);
            ShowFirstEmailPopup = false;
            ShowAddEmailPopup = false;
        }

        /// <summary>
        /// Runs three checks in order, each showing the error box with its own resource texts and
        /// returning false: invalid address, address already watched, limit reached. On success it
        /// remembers the address and opens the code popup; the account itself is added only later
        /// by ValidateCode.
        /// </summary>
        public bool AddMailCommandLogic(string newMail = "", bool skipCodeRequest = false)
        {
            if (String.IsNullOrWhiteSpace(newMail) || !GeneralHelper.IsValidEmail(newMail))
            {
                string headline = Application.Current.FindResource("AccountAlarm.EMailWrongHeadline")?.ToString() ?? "";
                string text = Application.Current.FindResource("AccountAlarm.EMailWrong")?.ToString() ?? "";
                UiTextHeadline = headline;
                UiText = text;
                UiButtonColorBrush = (SolidColorBrush) Application.Current.FindResource("AccountAlarmSlateBlueBrush");
                IsEmailValidation = false;
                ShowErrorBox();
                return false;
            }

            if (AccountsToCheck.Any(x => x.Email.Equals(newMail, StringComparison.CurrentCultureIgnoreCase)))
            {
                string headline = Application.Current.FindResource("AccountAlarm.EmailAlreadyUsedHeadline")?.ToString() ?? "";
                string text = Application.Current.FindResource("AccountAlarm.EmailAlreadyUsed")?.ToString() ?? "";
                UiTextHeadline = headline;
                UiText = text;
                UiButtonColorBrush = (SolidColorBrush)Application.Current.FindResource("AccountAlarmSlateBlueBrush");
                IsEmailValidation = false;
                ShowErrorBox();
                return false;
            }

            if (AccountsToCheck.Count == MaxEmailAddresses)
            {
                ShowTooManyEmailsPopup();
                return false;
            }

            if (!skipCodeRequest)
            {
                // The hash of the address is sent along; it is the same value ValidateCode later
                // expects the user to type.
                CobiInvitationApi.RequestAccessCode(newMail, Helper.GeneralHelper.GetHashCode(newMail), AbstractApplication.Log);
            }

            IsEmailValidation = true;
            _requestedEmail = newMail;
            // Clears the invalid-code marker left by an earlier failed attempt.
            CheckNumberUserInputValid = true;

            InvokePropertyChanged(nameof(CheckNumberUserInputValid));
            InvokePropertyChanged(nameof(IsEmailValidation));

            try
            {
                ShowEmailValidationPopup = true;
                InvokePropertyChanged(nameof(ShowEmailValidationPopup));
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Cancels the scanner's work for the address first, then disposes its breaches, removes
        /// the item (AccountsChanged drops its subscription) and saves the remaining list.
        /// </summary>
        public void RemoveEmailAccount(object obj)
        {
            if (!(obj is MailViewModel mailViewModel)) return;

            if (!String.IsNullOrWhiteSpace(mailViewModel.Email))
            {
                Scanner.Instance.CancelTaskByMail(mailViewModel.Email);
            }

            mailViewModel.Breaches.ForEach(breach => breach.Dispose());
            AccountsToCheck.Remove(mailViewModel);
            StorageHelper.SetEmailAddresses(AccountsToCheck.ToList());
        }

        private void ShowTooManyEmailsPopup()
        {
            string headline = Application.Current.FindResource("AccountAlarm.MaxMailNumberHeadline")?.ToString() ?? "";
            string text = Application.Current.FindResource("AccountAlarm.MaxMailNumber")?.ToString() ?? "";
            UiTextHeadline = headline;
            // The text resource takes the limit as {0}, which is replaced by 3 here.
            UiText = String.Format(text, MaxEmailAddresses);
            UiButtonColorBrush = (SolidColorBrush)Application.Current.FindResource("AccountAlarmSlateBlueBrush");
            IsEmailValidation = false;
            ShowErrorBox();
        }

        /// <summary>
        /// Forgets the pending address and closes the code popup; the account is not added.
        /// </summary>
        public void CancelCodeValidation(object obj)
        {
            try
            {
                _requestedEmail = null;
                ShowEmailValidationPopup = false;
                InvokePropertyChanged(nameof(ShowEmailValidationPopup));
            }
            catch (Exception e)
            {
                AbstractApplication.Log.Error(e);
            }
        }

        /// <summary>
        /// Compares the typed code with the hash of the pending address as an exact string match;
        /// on a match the account is added, otherwise the popup stays open and
        /// CheckNumberUserInputValid turns false.
        /// </summary>
        public void ValidateCode(object obj)
        {
            if (Helper.GeneralHelper.GetHashCode(_requestedEmail).Equals(CheckNumberUserInput))
            {
                ValidationCodeCorrect(_requestedEmail);
                _requestedEmail = null;
                ShowEmailValidationPopup = false;
                InvokePropertyChanged(nameof(ShowEmailValidationPopup));
            }
            else
            {
                CheckNumberUserInputValid = false;
                InvokePropertyChanged(nameof(CheckNumberUserInputValid));
            }
        }

        public void ClosePopup(object obj)
        {
            IsOpen = false;
        }

        public void ChangePasswordVisibility(object obj)
        {
            HidePassword = !HidePassword;
        }


        /// <summary>
        /// Adds, saves and starts scanning the confirmed address, then empties the code box and
        /// resets its validity for the next add.
        /// </summary>
        private void ValidationCodeCorrect(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                AbstractApplication.Log.Info("Empty email. Skipping...");
                return;
            }
            MailViewModel mailViewModel = new MailViewModel(new MailModel(email));
            AccountsToCheck.Add(mailViewModel);
           
            // The whole list is saved each time, replacing the stored addresses.
            StorageHelper.SetEmailAddresses(AccountsToCheck.ToList());
            AbstractApplication.Log?.Info("New email added (" + email + ")");
            // Unwrap gives a task that tracks the async scan itself, so LogExceptions also sees
            // failures thrown after the first await.
            Task.Factory.StartNew(async () => 
            { 
                await Scanner.Instance.InitializeScanForMail(AbstractApplication.Log, mailViewModel, true);
            }).Unwrap().LogExceptions(AbstractApplication.Log);

            CheckNumberUserInput = "";
            CheckNumberUserInputValid = true;
            InvokePropertyChanged(nameof(CheckNumberUserInputValid));
            InvokePropertyChanged(nameof(CheckNumberUserInput));
        }


        private void ShowErrorBox()
        {
            IsOpen = true;
        }



        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path stops the loop: it cancels, blocks until the current pass and
        /// its one-second sleep end, and only then disposes token and task.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            AbstractApplication.Log.Info("Dispose! - disposing: " + disposing);

            if (disposing)
            {
                _refreshToken.Cancel();
                _refreshTask.Wait();
                _refreshToken.Dispose();
                _refreshTask.Dispose();
                AbstractApplication.Log.Info("Dispose! - done");
            }
        }


        /// <summary>
        /// Downloads the full breach list and stores the newest entry's name and date together with
        /// the list; a failed call or an empty result is logged and leaves the stored values
        /// unchanged. The refresh loop picks up the stored list on its next pass.
        /// </summary>
        public async Task DownloadGlobalBreachesAsync()
        {
            List<HaveIBeenPwnedDtoV2> breaches;
            try
            {
                breaches = await HaveIBeenPwnedApi.GetAllBreaches();
            }
            catch (Exception e)
            {
                AbstractApplication.Log?.Error("Error while updating global breaches", e);
                return;
            }


            if (breaches == null || breaches.Count == 0)
            {
                AbstractApplication.Log?.Error("No global breaches available. Stopping update.");
                return;
            }

            // Ascending by ModifiedDate, so the last element is the most recently modified breach.
            breaches.Sort((p, q) => p.ModifiedDate.CompareTo(q.ModifiedDate));

            HaveIBeenPwnedDtoV2 lastBreach = breaches.ElementAt(breaches.Count-1);

            // The domain is preferred; a breach with a blank domain is shown by its title.
            LastBreachTitle = string.IsNullOrWhiteSpace(lastBreach.Domain) ? lastBreach.Title : lastBreach.Domain;
            LastBreachDate = lastBreach.ModifiedDate;
            LastGlobalBreaches = breaches;
            StorageHelper.SetLastBreachDate(LastBreachDate);
            StorageHelper.SetLastBreachTitle(LastBreachTitle);
            StorageHelper.SetLastGlobalBreaches(LastGlobalBreaches);
        }
        /// <summary>
        /// Runs on the refresh thread each pass and rereads storage, so values saved elsewhere
        /// appear within about a second. Example: two stored breaches with PwnCount 1000 and 250
        /// give AffectedPages 2 and AffectedAccountsGlobal 1250.
        /// </summary>
        private void UpdateGlobalBreaches()
        {
            IEnumerable<HaveIBeenPwnedDtoV2> breaches = StorageHelper.GetLastGlobalBreaches();
            LastBreachDate = StorageHelper.GetLastBreachDate();
            LastBreachTitle = StorageHelper.GetLastBreachTitle();

            if (breaches != null)
            {
                AffectedPages = breaches.ToList().Count;
                AffectedAccountsGlobal = (long) breaches.Sum(acc => acc.PwnCount);
            }

            // Cleared even when no list is stored, so the loading state ends after the first pass.
            LoadingData = false;
        }


        /// <summary>
        /// Each pass is wrapped so a failure is logged and the loop goes on; the sleep in finally
        /// spaces every pass, failed or not, about one second apart.
        /// </summary>
        private void RefreshData()
        {
            while (!_refreshToken.IsCancellationRequested)
            {
                try
                {
                    UpdateGlobalBreaches();

                    // An empty account list also gives green, because All is true on an empty
                    // sequence. The accounts are read on the UI thread, which adds and removes them;
                    // Dispose's cancel ends a wait for it.
                    IndicatorBarStyle = Application.Current.Dispatcher.Invoke(() => AccountsToCheck.All(y => y.AllBreachesIgnored()), DispatcherPriority.Normal, _refreshToken.Token)
                        ? (Style) Application.Current.TryFindResource("GreenBackground")
                        : (Style) Application.Current.TryFindResource("RedBackground");
                }
                catch (Exception e)
                {
                    AbstractApplication.Log.Error("Error while refreshing", e);
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }

            AbstractApplication.Log.Info("refreshing has been cancelled");
        }

        /// <summary>
        /// Any key pressed while a popup is open moves focus into that popup's input, checked in
        /// the order add, first-email, password; for the password popup HidePassword picks the
        /// visible box.
        /// </summary>
        private void Mw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          

            if (!(sender is View.Windows.MainWindow mw)) return;

            if (ShowAddEmailPopup)
            {
                mw.Overview.AddEmailPopupTextBox.Focus();
            }
            else if (ShowFirstEmailPopup)
            {
                mw.Overview.FirstEmailPopupTextBox.Focus();
            }
            else if (ShowPasswordCheckPopup)
            {
                if (HidePassword)
                {
                    mw.Overview.PasswordPasswordBox.Focus();
                }
                else
                {
                    mw.Overview.PasswordTextBox.Focus();
                }
            }
        }

        private void CheckPasswordCommandLogic(string password)
        {
            // Swaps the radar animation for the progress animation until the continuation swaps
            // them back.
            View.Views.MainView.StopRadarAnimation();
            View.Views.MainView.StartProgressAnimation();

            // Hashed on the calling thread; the worker below only sees the hash.
            string fullHash = GeneralHelper.GetPasswordHash(password);

            ShowPasswordCheckProgressBar = true;
            ShowPasswordCheckResult = false;

            Task.Factory.StartNew(() =>
            {
                // Stays 0 when no returned line matches.
                int breaches = 0;

                try
                {
                    IEnumerable<string> results = HaveIBeenPwnedApi.GetPasswordsForHash(fullHash.Substring(0, 5));

                    foreach (string hash in results)
                    {
                        if (hash.StartsWith(fullHash.Substring(5), StringComparison.OrdinalIgnoreCase))
                        {
                            // Lines have the form suffix:count, so the part after the colon is the
                            // count.
                            breaches = int.Parse(hash.Split(':')[1]);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    AbstractApplication.Log?.Error("Error while checking password", e);
                    // -1 marks a failed lookup, so it shows differently from zero matches.
                    breaches = -1;
                }
                  
                // Adds a one-second pause before the result shows, so the progress animation stays
                // visible even for fast replies.
                Thread.Sleep(1000);

                return breaches;
            })
                .LogExceptions(AbstractApplication.Log)
                .ContinueWith(result =>
                {
                    // Runs on the synchronization context captured when CheckPasswordCommandLogic
                    // was called, the UI thread when started by the command, so the view's
                    // animations and bound flags are updated there.
                    View.Views.MainView.StopProgressAnimation();
                    View.Views.MainView.StartRadarAnimation();

                    PasswordCheckResult = result.Result;
                    ShowPasswordCheckResult = true;
                    ShowPasswordCheckProgressBar = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
