using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;

namespace AccountAlarm.ViewModel.ViewModels
{
    /// <summary>
    /// The main window shows the overview, or the details of one address over it.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        private MailViewModel _details;

        public MailViewModel Details
        {
            get => _details;
            private set => SetProperty(ref _details, value);
        }

        public ICommand ShowOverviewCommand { get; }

        public MainWindowViewModel()
        {
            ShowOverviewCommand = new RelayCommand(obj => Details = null);
        }

        public void ShowDetails(MailViewModel mailViewModel)
        {
            Details = mailViewModel;
        }
    }
}
