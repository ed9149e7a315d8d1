/*
 * Shows the lines of one tb_bill_kiemke in its own window. The constructor loads the bill's lines,
 * keeps the bill, and creates the window bound to this object; init then shows it modally.
 * Executing writes each line back through updateSoluong and closes the window. The export command
 * hands the bill to a report view model built from report type 11.
 */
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
    public class WindowKiemKeDataVM : ModelBase
    {
        private Window _WD;

        public Window WD
        {
            get => _WD;
            set => SetProperty(ref _WD, value);
        }

        private tb_bill_kiemke _kk;

        public tb_bill_kiemke kk
        {
            get => _kk;
            set => SetProperty(ref _kk, value);
        }


        private IEnumerable<tb_billdetal_kiemke> _bdkiemkes;

        public IEnumerable<tb_billdetal_kiemke> bdkiemkes
        {
            get => _bdkiemkes;
            set => SetProperty(ref _bdkiemkes, value);
        }

        public ICommand CommandExportExcel
        {
            // The report view model is built and not kept, so whatever the export does happens
            // inside its constructor.
            get => new RelayCommand(obj =>
            {
                // xuất excel
                WindowBaoCaoChiTietVM windowBaoCaoChiTietVM = new WindowBaoCaoChiTietVM(tb_report.getReportByTypeID(11), kk);
            },
            arg => true);
        }

        public ICommand CommandExecute
        {
            get => new RelayCommand(obj =>
            {
                // hoàn thành kiểm kê
                foreach (var item in bdkiemkes)
                {
                    // Lines are written one call at a time; an empty list writes nothing and the
                    // window simply closes.
                    tb_billdetal_kiemke.updateSoluong(item);
                }
                WD.Close();
            },
            arg => true);
        }

        public ICommand CommandImportExcel
        {
            get => new RelayCommand(obj =>
            {
            },
            arg => true);
        }

        public WindowKiemKeDataVM(tb_bill_kiemke _bill)
        {
            bdkiemkes = tb_billdetal_kiemke.selectbilldetal(_bill);
            kk = _bill;
            WD = new WindowKiemKeData();
            WD.DataContext = this;
        }

        public void init()
        {
            // Blocks until the window closes.
            WD.ShowDialog();
        }
    }
}
