/*
 * Switches the program's language: the two handlers select English or German on the shared
 * LanguageSelection, whose LanguageChanged event App uses to swap the string dictionary.
 */
using System.Windows;
using AbDefault;
using AbLanguage.Model;

namespace AccountAlarm.View.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void English_Click(object sender, RoutedEventArgs e) => AbstractApplication.Language.Select(LanguageMeta.English);

        private void German_Click(object sender, RoutedEventArgs e) => AbstractApplication.Language.Select(LanguageMeta.German);
    }
}
