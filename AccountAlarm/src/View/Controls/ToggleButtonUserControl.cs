using System.Windows.Controls;

namespace AccountAlarm.View.Controls
{
    /// <summary>
    /// Holds a toggle button, disabled while Processing so that it can't be pressed again before its work is done.
    /// </summary>
    public class ToggleButtonUserControl : UserControl
    {
        public bool Processing
        {
            get => !IsEnabled;
            set => IsEnabled = !value;
        }
    }
}
