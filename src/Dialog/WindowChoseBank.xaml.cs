/*
 * Dialog listing the banks that tb_bank.getBanks returns for the current account and the given _wh
 * id. Unless the caller passes its own command, choosing a bank opens a file picker and stores the
 * file's bytes in the bank's bankqr. The bank is then passed to tb_bank.edit, and the window
 * closes with DialogResult true.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowChoseBank.xaml
    /// </summary>
    public partial class WindowChoseBank : Window
    {
        public WindowChoseBank()
        {
            InitializeComponent();
        }
    }

    public class WindowChoseBankVm : MVVM.Model.ModelBase
    {
        private IEnumerable<tb_bank> _Banks;
        Window wd;

        public IEnumerable<tb_bank> banks
        {
            get => _Banks;
            set
            {
                SetProperty(ref _Banks, value, nameof(banks));
            }
        }
        public ICommand choseBank { get; set; }

        void ChoseBankExec(object obj)
        {


            // The command parameter must be an object array whose first element is the chosen
            // bank; any other shape makes the casts throw.
            object[] oj = (object[])obj;
            tb_bank b = (tb_bank)oj[0];
            if (b != null)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                // A cancelled picker skips the read and the save, but the message is still shown
                // and the window still closes with DialogResult true.
                if (openFileDialog.ShowDialog().Value)
                {
                    using (FileStream stream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(stream))
                        {
                            b.bankqr = binaryReader.ReadBytes((int)stream.Length);
                            tb_bank.edit(b);
                        }
                    }
                }
                MessageBox.Show("Done");
                wd.DialogResult = true;
                wd.Close();
            }


        }

        public WindowChoseBankVm(Window _wd, Guid _wh, ICommand chb = null)
        {
            wd = _wd;
            banks = tb_bank.getBanks(Account.accountid, _wh);
            if (chb == null)
                choseBank = new RelayCommand(ChoseBankExec, arg => true);
            else
                choseBank = chb;
        }
    }
}
