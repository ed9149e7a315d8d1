/*
 * Drives the login dialog: the fields are bound to a fresh tb_user, and the login command, given
 * the window as its parameter, checks that user with tb_user.login. A match is stored through
 * Account.setAccount and the window closes; no match shows a message and keeps the dialog open.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace medicine.Dialog
{
    public class LoginViewModel : ModelBase
    {

        private tb_user _User;

        public tb_user user
        {
            get => _User;
            set
            {
                SetProperty(ref _User, value, "user");
            }
        }

        public ICommand loginCommand
        {
            get => new RelayCommand(LoginExec, CanLogin);
        }
        private bool CanLogin(object arg)
        {
            // Enabled when at least one of code and password is non-blank.
            return !String.IsNullOrWhiteSpace(user.usercode) || !String.IsNullOrWhiteSpace(user.userpassword);
        }

        bool _IsLoginForcus;
        public bool IsLoginForcus
        {
            get => _IsLoginForcus;
            set
            {
                SetProperty(ref _IsLoginForcus, value, "IsLoginForcus");
            }
        }

        private void LoginExec(object obj)
        {
            // A parameter that is not a Window still logs in and stores the account, but nothing
            // is closed.
            Window x = obj as Window;
            var item = tb_user.login(user);
            if (item == null)
            {
                MessageBox.Show("Đăng nhập không thành công");
            }
            else
            {
                Account.setAccount(item);
                x?.Close();
            }
        }
        public LoginViewModel()
        {
            user = new tb_user();
            // Flips the flag from its default false to true, raising a change notice for whatever
            // is bound to it.
            IsLoginForcus = !IsLoginForcus;
        }
    }
}
