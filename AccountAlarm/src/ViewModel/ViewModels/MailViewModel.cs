/*
 * Presents one monitored mail address. It wraps the stored MailModel, holds one BreachViewModel
 * per breach, and offers commands to ignore or unignore every breach, remove the address, or open
 * details. Ignore state is kept in two places, as each breach's IgnoreBreach flag and as hash
 * codes in Model; each change updates both and then stores the model through StorageHelper.
 * UnignoredDataCategories is derived from DataCategories and those flags. It is recomputed when
 * DataCategories is set or when a single breach's ignore changes, and the bulk commands set it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AccountAlarm.Model;
using AccountAlarm.Model.Storage;

namespace AccountAlarm.ViewModel.ViewModels
{
    public class MailViewModel : BaseViewModel
    {
        public readonly MailModel Model;
        private bool _downloadDone;
        private List<BreachViewModel> _breaches;
        private List<DataCategoryEnum> _dataCategories;
        private List<DataCategoryEnum> _unignoredDataCategories;

        public string Email => Model.Email;

        public List<int> IgnoredBreaches => Model.IgnoredBreaches;

        public bool DownloadDone {
            get => _downloadDone;
            set => SetProperty(ref _downloadDone, value);
        }

        public List<DataCategoryEnum> DataCategories
        {
            get => _dataCategories;
            set
            {
                // The refresh returns without change while Breaches is empty, so the subset is
                // only computed if breaches are already assigned.
                SetProperty(ref _dataCategories, value);
                UpdateUnignoredDataCategories();
            }
        }

        public List<DataCategoryEnum> UnignoredDataCategories
        {
            get => _unignoredDataCategories;
            set => SetProperty(ref _unignoredDataCategories, value);
        }

        public List<BreachViewModel> Breaches
        {
            get => _breaches;
            set => SetProperty(ref _breaches, value);
        }

        public ICommand IgnoreAllAlarmsCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand ShowDetailsCommand { get; set; }
        public ICommand ShowDetailsSplitButtonCommand { get; set; }
        public ICommand UnignoreAllAlarmsCommand { get; set; }

        public MailViewModel(MailModel model)
        {
            Model = model;

            Breaches = new List<BreachViewModel>();

            // Both bulk commands have CanExecute checks that count the breaches with the matching
            // flag, so each one is disabled when there is nothing to change.
            IgnoreAllAlarmsCommand = new RelayCommand(IgnoreAllAlarms, CanIgnoreAllAlarms);
            RemoveCommand = new RelayCommand(Remove);
            ShowDetailsCommand = new RelayCommand(ShowDetails, CanShowDetails);
            ShowDetailsSplitButtonCommand = new RelayCommand(ShowDetailsSplitButton);
            UnignoreAllAlarmsCommand = new RelayCommand(UnignoreAllAlarms, CanUnignoreAllAlarms);
        }

        private bool CanIgnoreAllAlarms(object obj)
        {
            return Breaches.Count(x => !x.IgnoreBreach) > 0;
        }

        private void IgnoreAllAlarms(object obj)
        {
            // Flags are set directly rather than through each breach's toggle, so the categories
            // and storage are updated once for the whole batch instead of once per breach.
            foreach (var breach in Breaches.Where(x => !x.IgnoreBreach))
            {
                breach.IgnoreBreach = true;
                Model.AddBreachIgnore(breach.GetHashCode());
            }

                InvokePropertyChanged(nameof(Breaches));
            // With every breach ignored, no category stays unignored.
            UnignoredDataCategories = new List<DataCategoryEnum>();
            StorageHelper.UpdateEmailAddress(Model);
        }

        private void Remove(object obj)
        {
            App.MainViewModel.RemoveEmailAccount(this);
        }

        private bool CanShowDetails(object obj)
        {
            return Breaches.Count > 0;
        }

        public void ShowDetails(object obj)
        {
            App.MainWindowViewModel.ShowDetails(this);
        }

        /// <summary>
        /// This command has no CanExecute, so an empty breach list is guarded here instead.
        /// </summary>
        private void ShowDetailsSplitButton(object obj)
        {
            if(Breaches.Count > 0)
                App.MainWindowViewModel.ShowDetails(this);
        }

        private bool CanUnignoreAllAlarms(object obj)
        {
            return Breaches.Count(x => x.IgnoreBreach) > 0;
        }

        private void UnignoreAllAlarms(object obj)
        {
            foreach (var breach in Breaches.Where(x => x.IgnoreBreach))
            {
                breach.IgnoreBreach = false;
                Model.RemoveBreachIgnore(breach.GetHashCode());
            }

            InvokePropertyChanged(nameof(Breaches));
            // With nothing ignored, every category counts again, so the full list is copied.
            UnignoredDataCategories = new List<DataCategoryEnum>(DataCategories);
            StorageHelper.UpdateEmailAddress(Model);
        }

        /// <summary>
        /// A breach calls this after flipping its own flag, and the recalculation reads those
        /// flags.
        /// </summary>
        public void AddBreachIgnore(int hash)
        {
            Model.AddBreachIgnore(hash);
            InvokePropertyChanged(nameof(Breaches));
            UpdateUnignoredDataCategories();
        }

        public void RemoveBreachIgnore(int hash)
        {
            Model.RemoveBreachIgnore(hash);
            InvokePropertyChanged(nameof(Breaches));
            UpdateUnignoredDataCategories();
        }

        public bool AllBreachesIgnored()
        {
            // A missing or empty list counts as all ignored.
            return Breaches == null || Breaches.Count == 0 || Breaches.All(x => x.IgnoreBreach);
        }

        /// <summary>
        /// This method updates UnignoredDataCategories. 
        /// All ignored Breaches don't count for this calculation. 
        /// If there are only ignored Breaches the list will be empty.
        /// </summary>
        private void UpdateUnignoredDataCategories()
        {
            // With no breaches, the previous value is left untouched.
            if (Breaches == null || Breaches.Count == 0)
                return;

            if (Breaches.All(x => x.IgnoreBreach))
            {
                UnignoredDataCategories = new List<DataCategoryEnum>();
                return;
            }

            #region No Ignore set
            if (Breaches.All(x => x.IgnoreBreach == false))
            {
                UnignoredDataCategories = new List<DataCategoryEnum>(DataCategories);
                return;
            }
            #endregion

            #region Some Ignore set
            // Union keeps each category only once. For example, unignored breaches with categories
            // {1,3} and {3,2} give [1,3,2], which is sorted descending to [3,2,1]. Only this
            // branch sorts; the no-ignore branch keeps the order of DataCategories.
            var unignoredDataCategories = new List<DataCategoryEnum>();
            foreach (var breach in Breaches.Where(x => x.IgnoreBreach == false))
            {
                unignoredDataCategories = unignoredDataCategories.Union(breach.DataCategories).ToList();
            }

            UnignoredDataCategories = unignoredDataCategories.OrderByDescending(x => x).ToList();
            #endregion
        }
    }
}
