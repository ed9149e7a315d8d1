/*
 * Code-behind for a user control exposing one string dependency property, PopupValue, so markup
 * can bind a value into it; the constructor only loads the control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace medicine.Controls
{
    /// <summary>
    /// Interaction logic for UserPopup.xaml
    /// </summary>
    public partial class UserPopup : UserControl
    {

        public static readonly DependencyProperty PopupValueProperty =
            DependencyProperty.Register("PopupValue", typeof(string), typeof(UserPopup));

        public string PopupValue
        {
            get { return (string)GetValue(PopupValueProperty); }
            set { SetValue(PopupValueProperty, value); }
        }

        public UserPopup()
        {
            InitializeComponent();
        }
    }
}
