/*
 * A login window that builds a fresh LoginViewModel on its first Loaded event and copies every
 * PasswordBox change into the model's user password.
 */
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    public partial class WindowLogin : Window
    {

        private LoginViewModel viewModel;

        public WindowLogin()
        {
            InitializeComponent();
            this.Loaded += WindowLogin_Loaded;
        }

        private void WindowLogin_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = new LoginViewModel();
            this.DataContext = viewModel;
            this.Loaded -= WindowLogin_Loaded;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // Members resolve at run time, so a DataContext without user.userpassword throws
                // here instead of failing to compile.
                dynamic vm = this.DataContext;
                vm.user.userpassword = ((PasswordBox)sender).Password;
            }
        }
    }
}
