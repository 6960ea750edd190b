/*
 * Code-behind for a user control that registers a Brush dependency property, Color, so the color
 * can be set or bound like any WPF property and is listed under Common in the designer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AccountAlarm.View.Controls.Category
{
    /// <summary>
    /// Interaction logic for User.xaml
    /// </summary>
    public partial class User : UserControl
    {
        /// <summary>
        /// default(Brush) is null, so Color reads null until it is set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(User),
                new UIPropertyMetadata(default(Brush)));

        public User()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Category("Common"), System.ComponentModel.Browsable(true)]
        public Brush Color
        {
            get => (Brush) GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }
}
