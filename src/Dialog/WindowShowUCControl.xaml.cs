/*
 * Hosts any given user control in a window. The control is put in a small view model as uc, and
 * the XAML binds to that property. The view model is the DataContext from construction.
 */
using medicine.MVVM;
using medicine.MVVM.Model;
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowShowUCControl.xaml
    /// </summary>
    public partial class WindowShowUCControl : Window
    {
        /// <summary>
        /// Public, so a caller can swap in another control later through uc, which raises a change
        /// notification.
        /// </summary>
        public WindowShowUCControlVN VM;
        public WindowShowUCControl(UserControl _u)
        {
            InitializeComponent();
            VM = new WindowShowUCControlVN(_u);
            this.DataContext = VM;
        }
    }

    public class WindowShowUCControlVN : ModelBase
    {
        private UserControl _uc;

        public UserControl uc { get => _uc; set => SetProperty(ref _uc, value); }

        public WindowShowUCControlVN(UserControl _u)
        {
            uc = _u;
        }

    }
}
