/*
 * Wraps one breach record for a mail address and exposes an ignore toggle and an
 * original-description toggle to the view. Toggling ignore passes the record's hash code to the
 * owning MailViewModel, which records it and recalculates the unignored categories, and the mail
 * model is then stored again. A language-change subscription keeps the description toggle matched
 * to the UI language until Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbDefault;
using AccountAlarm.Helper;
using AccountAlarm.Model;
using AccountAlarm.Model.HaveIBeenPwned;
using AccountAlarm.Model.Storage;
using AccountAlarm.View.Controls;
using AbCommons.Extensions;
using AbLanguage.Model;

namespace AccountAlarm.ViewModel.ViewModels
{
    public class BreachViewModel : BaseViewModel, IDisposable
    {
        private readonly MailViewModel _mailViewModel;
        private readonly HaveIBeenPwnedDtoV2 _model;

        private bool _ignoreBreach;
        private bool _showOriginalDescription;
        public string Title => _model.Title;

        public string Email => _model.EMail;

        public string Description => _model.Description;

        public string Domain => _model.Domain;

        public string TranslatedDescription { get; set; }

        public List<DataCategoryEnum> DataCategories { get; set; }

        public bool IgnoreBreach
        {
            get => _ignoreBreach;
            set => SetProperty(ref _ignoreBreach, value);
        }

        public bool ShowOriginalDescription
        {
            get => _showOriginalDescription;
            set => SetProperty(ref _showOriginalDescription, value);
        }

        public bool IsGermanSelected => AbstractApplication.Language.IsGermanSelected;

        public ICommand ShowOriginalDescriptionCommand { get; set; }

        public ICommand TriggerIgnoreCommand { get; set; }

        public BreachViewModel(MailViewModel mailViewModel, HaveIBeenPwnedDtoV2 model)
        {
            _mailViewModel = mailViewModel;

            _model = model;
            // This writes into the shared record, so after construction the record itself carries
            // the owning address and the HTML-free text.
            _model.EMail = mailViewModel.Email;
            _model.Description = GeneralHelper.StripHtml(model.Description);

            DataCategories = DataCategory.RetrieveDataCategories(model.DataClasses);

            // The original text is shown by default unless German is the selected language.
            ShowOriginalDescription = !IsGermanSelected;

            // Set commands
            ShowOriginalDescriptionCommand = new RelayCommand(ShowOriginalDescriptionLogic);
            TriggerIgnoreCommand = new RelayCommand(TriggerIgnore);

            // Activate event handler
            AbstractApplication.Language.LanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(IsGermanSelected));
            // A language switch resets any manual toggle to that language's default.
            ShowOriginalDescription = !IsGermanSelected;
        }

        /// <summary>
        /// Detaches the language handler once the breach is replaced or its address removed.
        /// </summary>
        public void Dispose()
        {
            AbstractApplication.Language.LanguageChanged -= OnLanguageChanged;
        }

        public void ShowOriginalDescriptionLogic(object obj)
        {
            // The command parameter must be the toggle button itself, so that its Processing flag
            // can be raised while the flip runs.
            var button = obj as ToggleButtonUserControl;
            if (button == null)
            {
                AbstractApplication.Log.Debug("Missing CommandParameter for ToggleButtonUserControl");
                return;
            }

            button.Processing = true;
            // The flip runs on a pool task. The continuation uses the context captured here, which
            // must be the UI thread's, so Processing is cleared on that thread.
            Task.Factory.StartNew(() => { ShowOriginalDescription = !ShowOriginalDescription; }).LogExceptions(AbstractApplication.Log).ContinueWith(task =>
            {
                button.Processing = false;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void TriggerIgnore(object obj)
        {
            // Flip the flag first, because the mail view model recomputes its categories from each
            // breach's IgnoreBreach flag.
            IgnoreBreach = !IgnoreBreach;
            if(IgnoreBreach)
                _mailViewModel.AddBreachIgnore(_model.GetHashCode());
            else
                _mailViewModel.RemoveBreachIgnore(_model.GetHashCode());
            StorageHelper.UpdateEmailAddress(_mailViewModel.Model);
        }

        /// <summary>
        /// This returns the record's hash, which is the key kept in the ignore list; MailViewModel
        /// uses it when it ignores all breaches at once.
        /// </summary>
        public override int GetHashCode()
        {
            return _model.GetHashCode();
        }
    }
}
