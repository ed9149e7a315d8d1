using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System.Windows.Input;
using medicine.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Lists stock-take sessions and opens creation, printing and counting for the selected one.
    /// </summary>
    public class WindowKiemKeViewModel : ModelBase
    {
        private IEnumerable<tb_bill_kiemke> _kiemkes;

        public IEnumerable<tb_bill_kiemke> kiemkes
        {
            get => _kiemkes;
            set => SetProperty(ref _kiemkes, value);
        }
        private tb_bill_kiemke _kiemke;

        public tb_bill_kiemke kiemke
        {
            get => _kiemke;
            set => SetProperty(ref _kiemke, value);
        }

        public ICommand CommandAddKiemKe
        {
            get => new RelayCommand(obj =>
            {
                // kiemke is replaced right away with the current account and status 1, before any
                // date is confirmed; a dialog closed without a date puts the previous one back.
                var kiemkecu = kiemke;
                kiemke = new tb_bill_kiemke()
                {
                    userid = Account.accountid,
                    dm_billstatusid = 1,
                };
                WindowSelectDateVM select = new WindowSelectDateVM();
                select.CommandExect = new RelayCommand(
                    obj2 =>
                    {
                        // DialogResult is set before Close, so the check after init sees true.
                        select.WD.DialogResult = true;
                        kiemke.bill_kiemkeusedate = select.Time;
                        select.WD.Close();
                    },
                    arg2 => select.Time != DateTime.MinValue
                    );
                select.init();
                // The insert and the reload happen only when a date was confirmed. The new count's
                // id is kept, so it opens with its lines. The reload uses the same filter 1 as the
                // constructor.
                if (select.WD.DialogResult.Value)
                {
                    kiemke.bill_kiemkeid = tb_bill_kiemke.insertKiemke(kiemke).bill_kiemkeid;
                    kiemkes = tb_bill_kiemke.selectkiemke(1);
                }
                else kiemke = kiemkecu;
            },
            arg => true);
        }

        public ICommand CommandInKiemKe
        {
            get => new RelayCommand(obj =>
            {
                // Type 12 fills and saves the report in the constructor, with the count's fields as
                // parameters.
                WindowBaoCaoChiTietVM windowBaoCaoChiTietVM = new WindowBaoCaoChiTietVM(tb_report.getReportByTypeID(12), kiemke);
            },
            arg => kiemke != null);
        }

        public ICommand CommandKiemKe
        {
            get => new RelayCommand(obj =>
            {
                WindowKiemKeDataVM windowKiemKeDataVM = new WindowKiemKeDataVM(kiemke);
                windowKiemKeDataVM.init();
            },
            arg => kiemke != null);
        }

        public WindowKiemKeViewModel()
        {
            // Initial list, using the same filter value 1 as the reload after an insert.
            kiemkes = tb_bill_kiemke.selectkiemke(1);
        }
    }
}
