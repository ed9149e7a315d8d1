/*
 * Lets an administrator browse the stock entries of a chosen warehouse, narrow them with a
 * show-all switch and search text, export them to an Excel sheet, print item codes, and lock or
 * unlock remaining quantities. The view builds its view model at once from the hosting window but
 * binds it only on the first Loaded event. Choosing a warehouse reloads storedetalalls, the full
 * list every filter starts from, and each filter writes its result to storedetals. Every filter
 * path ends with the same rule: accounts other than the configured super admin see only entries
 * whose sd_contractdataid is not Guid.Empty.
 */
namespace medicine.MVVM.View
{
    using medicine.Document;
    using medicine.DataContext;
    using medicine.Dialog;
    using medicine.MVVM.Model;
    using medicine.Resources;
    using Microsoft.Win32;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class UCAdminNhap : UserControl
    {
        private UCAdminNhapViewModel VM;

        public UCAdminNhap(Window _wd)
        {
            this.InitializeComponent();
            // The view model is built here, so warehouses are loaded and the first one is selected
            // as soon as the control is constructed.
            VM = new UCAdminNhapViewModel(_wd);
            this.Loaded += UCAdminNhap_Loaded;
        }

        private void UCAdminNhap_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding waits for Loaded, and removing the handler keeps a later reload of the
            // control from assigning the DataContext again.
            this.DataContext = VM;
            this.Loaded -= UCAdminNhap_Loaded;
        }
    }

    public class UCAdminNhapViewModel : ModelBase
    {
        private Window _WD;

        public Window WD
        {
            get { return _WD; }
            set { SetProperty(ref _WD, value); }
        }

        /// <summary>
        /// Warehouses to choose from, read once in the constructor.
        /// </summary>
        private IEnumerable<tb_warehouse> _warehouses;

        public IEnumerable<tb_warehouse> warehouses
        {
            get { return _warehouses; }
            set { SetProperty(ref _warehouses, value); }
        }

        private tb_warehouse _warehouse;

        public tb_warehouse warehouse
        {
            get { return _warehouse; }
            set
            {
                // The reload below runs after SetProperty on every assignment, even when the same
                // warehouse is assigned again, because SetProperty's result is not checked; a null
                // value only stores the value and leaves the lists as they were.
                SetProperty(ref _warehouse, value);
                if (value != null)
                {
                    // This is the full list for the warehouse; the show-all and search filters
                    // start from it instead of reading the stock again.
                    storedetalalls = tb_storedetal.getStoresWithExpiry(value.warehouseid);
                    // The default view drops entries whose remaining plus locked quantity is zero:
                    // remaining 0 and locked 0 is hidden, while remaining 0 and locked 5 is kept.
                    // The current HienTatCa and search text are not applied here; they take effect
                    // only when one of them is next set.
                    storedetals = storedetalalls.Where(x => x.sd_itemremainingquantity + x.sd_itemlockquantity > 0);
                    // Same super-admin rule as the other filters: any other account loses entries
                    // that have no contract id.
                    if (Account.accountid != Config.getConfigUUID(ConfigItem.SupperAdminAccount))
                    {
                        storedetals = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                    }
                }
            }
        }

        private tb_storedetal _storedetal;

        public tb_storedetal storedetal
        {
            get { return _storedetal; }
            set { SetProperty(ref _storedetal, value); }
        }

        private IEnumerable<tb_storedetal> _storedetals;

        public IEnumerable<tb_storedetal> storedetals
        {
            get { return _storedetals; }
            set { SetProperty(ref _storedetals, value); }
        }

        /// <summary>
        /// Unfiltered entries of the selected warehouse; storedetals is always rebuilt from this
        /// list, never filtered further from its own previous value.
        /// </summary>
        private IEnumerable<tb_storedetal> _storedetalalls;

        public IEnumerable<tb_storedetal> storedetalalls
        {
            get { return _storedetalalls; }
            set { SetProperty(ref _storedetalalls, value); }
        }

        private bool _HienTatCa;

        public bool HienTatCa
        {
            get { return _HienTatCa; }
            set
            {
                // The list is rebuilt from storedetalalls each time, so switching back to false
                // does not depend on what was shown before; the search text is not reapplied on
                // this path.
                SetProperty(ref _HienTatCa, value);
                if (value)
                {
                    storedetals = storedetalalls;
                }
                else
                {
                    // An entry stays if either quantity is positive, so remaining 0 with 3 locked
                    // is still shown.
                    storedetals = storedetalalls.Where(x => x.sd_itemremainingquantity > 0 || x.sd_itemlockquantity > 0);
                }
                // This runs after the choice above, so even the show-all view hides entries
                // without a contract for accounts other than the super admin.
                if (Account.accountid != Config.getConfigUUID(ConfigItem.SupperAdminAccount))
                {
                    storedetals = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                }
            }
        }

        private string _txtSearch;

        public string txtSearch
        {
            get { return _txtSearch; }
            set
            {
                SetProperty(ref _txtSearch, value);
                // Empty or whitespace text falls back to the same two views that HienTatCa chooses
                // between.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (HienTatCa)
                        storedetals = storedetalalls;
                    else
                        storedetals = storedetalalls.Where(x => x.sd_itemremainingquantity > 0 || x.sd_itemlockquantity > 0);
                }
                else
                {
                    // The Where clauses are deferred and read txtSearch only when storedetals is
                    // enumerated; the text is trimmed first, so "  abc " searches for "abc".
                    if (HienTatCa)
                        storedetals = storedetalalls.Where(x => x.filter(txtSearch.Trim()));
                    else
                        storedetals = storedetalalls.Where(x => (x.sd_itemremainingquantity > 0 || x.sd_itemlockquantity > 0) && x.filter(txtSearch.Trim()));
                }
                if (Account.accountid != Config.getConfigUUID(ConfigItem.SupperAdminAccount))
                {
                    storedetals = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                }
            }
        }

        /// <summary>
        /// Each read of this property returns a new RelayCommand. It can run only once a warehouse
        /// is selected, because the export reads that warehouse's id.
        /// </summary>
        public ICommand CommandExportExcel
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // The warehouse is read again with getStores instead of reusing storedetals,
                    // so the show-all switch and the search text do not shape the sheet; only the
                    // super-admin rule is applied again.
                    IEnumerable<tb_storedetal> storedetals = tb_storedetal.getStores(warehouse.warehouseid);
                    if (Account.accountid != Config.getConfigUUID(ConfigItem.SupperAdminAccount))
                    {
                        storedetals = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                    }
                    XSSFWorkbook workbook = new XSSFWorkbook();
                    ISheet sheet1 = workbook.CreateSheet();
                    //Dòng đầu tiên
                    IRow row = sheet1.CreateRow(1);
                    // The title sits in sheet row 1, which is the second row because NPOI rows are
                    // zero-based, in column 0.
                    row.CreateCell(0).SetCellValue("Báo cáo nhập hàng");

                    //Dòng thứ 2, là tên các header
                    row = sheet1.CreateRow(3);
                    ICell headerCell = null;
                    // Display headers go in row 3, and their order must match fieldItems and the
                    // Row array below, column for column.
                    string[] headerItems = new string[] { "STT", "ID nhập", "Kho ID", "Item ID", "Item code", "Số đăng ký", "Hạn dùng", "Số lượng nhập", "Số lượng còn lại", "Ngày nhập" };
                    int j = 0;
                    foreach (string headerText in headerItems)
                    {
                        headerCell = row.CreateCell(j);
                        headerCell.SetCellValue(headerText);
                        j++;

                    }
                    row = sheet1.CreateRow(4);
                    // Row 4 repeats the same ten columns as field names, one under each header.
                    string[] fieldItems = new string[] { "stt", "storedetalid", "warehouseid", "sd_itemid", "itemcode", "sd_itemregistrationnumber", "sd_itemexpiry", "sd_itemquantity", "sd_itemremainingquantity", "storedetadate" };
                    j = 0;
                    foreach (String headerText in fieldItems)
                    {
                        headerCell = row.CreateCell(j);
                        headerCell.SetCellValue(headerText);
                        j++;
                    }

                    // Data starts at row 5, so the running number j - 4 gives 1 for the first
                    // entry, 2 for the next, and so on.
                    j = 5;
                    foreach (tb_storedetal c in storedetals)
                    {
                        row = sheet1.CreateRow(j);
                        object[] Row = new object[] { j - 4, c.storedetalid, c.warehouseid, c.sd_itemid, c.itemcode, c.sd_itemregistrationnumber, c.sd_itemexpiry, c.sd_itemquantity, c.sd_itemremainingquantity, c.storedetadate };
                        for (int i = 0; i < Row.Length; i++)
                        {
                            Excel.setCellValue(row.CreateCell(i), Row[i]);
                        }
                        j++;
                    }

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                    // ShowDialog returns false on cancel; in that case nothing is written and the
                    // built workbook is dropped.
                    if (saveFileDialog.ShowDialog().Value)
                    {

                        FileStream file = new FileStream(saveFileDialog.FileName, FileMode.Create, System.IO.FileAccess.Write);
                        // The stream is closed before Process.Start, so the workbook is complete
                        // on disk when it is opened.
                        workbook.Write(file, false);
                        file.Close();
                        System.Diagnostics.Process.Start(saveFileDialog.FileName);
                        MessageBox.Show("Đã hoàn thành");
                    }
                }, (arg) => warehouse != null);
            }
        }

        public ICommand CommandKiemKe
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    WindowKiemKe windowKiemKe = new WindowKiemKe();
                    windowKiemKe.ShowDialog();
                }, (arg) => true);
            }
        }

        public ICommand CommandImportExcel
        {
            get
            {
                return new RelayCommand((obj) =>
                {

                }, (arg) => true);
            }
        }

        public ICommand CommandAddStoreDetal
        {
            get
            {
                return new RelayCommand((obj) =>
                {

                }, (arg) => true);
            }
        }

        public ICommand CommandPrintCode
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // Loads the item together with its price so the label can show the name, code,
                    // formatted price and unit.
                    tb_item tbItem = tb_item.getItemWithPrice(storedetal.sd_itemid);
                    // The cast binds before the division, so the quantity is truncated and then
                    // halved with integer division: a quantity of 7 gives 3.
                    WindowPrinterpriview windowPrinterpriview = new WindowPrinterpriview(new DocTemCode(tbItem.itemname, tbItem.itemcode, Money.Amount(tbItem.itemprice), tbItem.itemunit), false, (int)storedetal.sd_itemquantity / 2);
                    windowPrinterpriview.ShowDialog();
                }, (arg) => storedetal != null);
            }
        }

        public ICommand CommandLockItem
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // Only a positive return counts as success; any other value shows the failure
                    // message and leaves the entry unchanged.
                    if (tb_storedetal.lockItemQuantity(storedetal) > 0)
                    {
                        MessageBox.Show("Hoàn thành");
                        // Mirrors the lock in memory by moving remaining into locked: remaining 10
                        // and locked 2 become remaining 0 and locked 12. With remaining at 0, this
                        // command's CanExecute then turns false.
                        storedetal.sd_itemlockquantity += storedetal.sd_itemremainingquantity;
                        storedetal.sd_itemremainingquantity = 0;
                    }
                    else
                    {
                        MessageBox.Show("Không thành công");
                    }
                }, (arg) => storedetal != null && storedetal.sd_itemremainingquantity > 0);
            }
        }

        public ICommand CommandUnlockItem
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // On success only a message is shown; unlike locking, this path does not
                    // change the entry's quantities in memory.
                    if (tb_storedetal.unlockItemQuantity(storedetal) > 0)
                    {
                        MessageBox.Show("Hoàn thành");
                    }
                }, (arg) => storedetal != null && storedetal.sd_itemlockquantity > 0);
            }
        }

        public UCAdminNhapViewModel(Window _wd)
        {
            WD = _wd;
            warehouses = tb_warehouse.getwarehouse();
            // Selecting the first warehouse goes through the warehouse setter, so its stock list
            // loads during construction; with no warehouses, warehouse stays null and the stock
            // lists are not set.
            if (warehouses.Any())
            {
                warehouse = warehouses.First();
            }
        }
    }
}
