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
    /// Interaction logic for Personal.xaml
    /// </summary>
    public partial class Personal : UserControl
    {
        /// <summary>
        /// No default brush is given, so Color reads null until it is set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(Personal),
                new UIPropertyMetadata(null));

        public Personal()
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
