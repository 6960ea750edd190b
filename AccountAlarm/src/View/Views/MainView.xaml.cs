using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AccountAlarm.View.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// The view that the static animation calls act on.
        /// </summary>
        private static MainView _current;

        public MainView()
        {
            InitializeComponent();
            _current = this;
            Loaded += (sender, e) => StartRadarAnimation();
        }

        public static void StartRadarAnimation() => Animation("RadarAnimation").Begin(_current, true);

        public static void StopRadarAnimation() => Animation("RadarAnimation").Stop(_current);

        public static void StartProgressAnimation() => Animation("ProgressAnimation").Begin(_current, true);

        public static void StopProgressAnimation() => Animation("ProgressAnimation").Stop(_current);

        private static Storyboard Animation(string key) => (Storyboard) _current.Resources[key];

        public void ClearPasswordBoxes()
        {
            PasswordPasswordBox.Clear();
            PasswordTextBox.Clear();
        }

        /// <summary>
        /// The TextBox holds the password whichever box is shown, as the check reads it from there.
        /// </summary>
        private void PasswordPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordTextBox.Text != PasswordPasswordBox.Password)
                PasswordTextBox.Text = PasswordPasswordBox.Password;
        }

        private void PasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PasswordPasswordBox.Password != PasswordTextBox.Text)
                PasswordPasswordBox.Password = PasswordTextBox.Text;
        }
    }
}
