/*
 * Sets up the shared log, the app's year and version, the language and its strings before any view
 * model or window exists, then shows the main window and starts, without awaiting, a scan for each
 * stored address and a download of the global breaches. Unawaited tasks report their faults only
 * through LogExceptions. On exit the main view model is disposed and each address's scan is
 * cancelled by its email.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using AbCommons.Extensions;
using AbDefault;
using AbLanguage;
using AbLanguage.Model;
using AccountAlarm.Common.Logger;
using AccountAlarm.Model;
using AccountAlarm.View.Windows;
using AccountAlarm.ViewModel.ViewModels;

namespace AccountAlarm
{
    public partial class App : Application
    {
        public static MainViewModel MainViewModel { get; private set; }

        public static MainWindowViewModel MainWindowViewModel { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The log is set first because every later step that can fail hands
            // AbstractApplication.Log on.
            AbstractApplication.Log = AccountAlarmLogger.Instance;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The year is the executable's last write time, not today's date.
            AbstractApplication.AppInformation = new AppInformation
            {
                Year = File.GetLastWriteTime(assembly.Location).Year,
                Version = assembly.GetName().Version.ToString()
            };
            // Only a German UI culture gives German; every other culture, English included, gives
            // English.
            AbstractApplication.Language = new LanguageSelection(
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? LanguageMeta.German : LanguageMeta.English);
            AbstractApplication.Language.LanguageChanged += SetStrings;
            // Called once directly for the starting language, as later changes reach SetStrings
            // only through the event.
            SetStrings(AbstractApplication.Language.Selected);

            MainViewModel = new MainViewModel();
            MainWindowViewModel = new MainWindowViewModel();
            MainWindow = new MainWindow { DataContext = MainWindowViewModel };
            MainWindow.Show();

            foreach (MailViewModel mailViewModel in MainViewModel.AccountsToCheck)
            {
                Scanner.Instance.InitializeScanForMail(AbstractApplication.Log, mailViewModel, false).LogExceptions(AbstractApplication.Log);
            }
            MainViewModel.DownloadGlobalBreachesAsync().LogExceptions(AbstractApplication.Log);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            MainViewModel.Dispose();
            foreach (MailViewModel mailViewModel in MainViewModel.AccountsToCheck)
            {
                Scanner.Instance.CancelTaskByMail(mailViewModel.Email);
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Puts the language's strings in place of the others; the views look them up dynamically.
        /// </summary>
        private void SetStrings(LanguageMeta language)
        {
            // Index 0 must already exist; assigning it replaces that one dictionary, so switching
            // languages again and again never piles up dictionaries.
            Resources.MergedDictionaries[0] = new ResourceDictionary
            {
                Source = new Uri("src/Resources/Strings." + language.Code + ".xaml", UriKind.Relative)
            };
        }
    }
}
