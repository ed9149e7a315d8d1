/*
 * Backs an admin screen with commands that move sales data between databases and manage remembered
 * prices. The sync command works in a fixed order: it reads unsynced bills and copies them,
 * recomputes price and representative fields on the store detail rows those bills use, and passes
 * the bills that keep contract-linked details to insertBillBenhVienAsync. It then deletes the
 * remaining details and marks the run complete. Other commands clear remaining stock, push the
 * sold-item catalog, show remembered prices, and export or import them through an Excel sheet
 * whose key row ties export to import. A table-copy command reads a whole table through dcbanhang
 * and upserts each row into dcCore and dcBaoCao, with the table picked by StringSelect from the
 * names the constructor puts in StringArray; only that command has a condition on running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dapper;
using medicine.DataContext;
using medicine.Dialog;
using medicine.MVVM.Model;
using medicine.Resources;
using Microsoft.Win32;
using Npgsql;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace medicine.MVVM.View
{
    /// <summary>
    /// View model for the admin sync screen. Properties raise change notice through SetProperty
    /// from ModelBase. Each command getter builds a new RelayCommand every time it is read, so
    /// bindings get a fresh instance on each read.
    /// </summary>
    public class UCAdminDongBoVM : ModelBase
    {
        /// <summary>
        /// Backing field for StringArray, the list of table names the copy command understands.
        /// </summary>
        string[] _StringArray;
        /// <summary>
        /// Backing field for StringSelect. Its value is the switch key in CommandCapNhatTuBan and
        /// the condition for that command's CanExecute.
        /// </summary>
        string _StringSelect;
        /// <summary>
        /// /////////////////////////////////////Lệnh
        /// </summary>
        public ICommand CommandDongBoExect
        {
            // Runs the whole sync on the thread that invokes the command, one step after another,
            // and the command can always execute. The steps depend on each other: store ids are
            // gathered before bills are trimmed, and owner rows are set before dependent rows copy
            // from them.
            get => new RelayCommand(o =>
            {
                // One try covers every step. A failure at any point shows the exception and stops,
                // and nothing this method already wrote is undone by it. In particular,
                // hoanthanhdongbo is then never reached for the run record that themlanDongBo
                // created.
                try
                {
                    // The sold-item list is read once here and reused in both store passes below
                    // to find items whose itemselltypeid is 1.
                    var DSThuoc = tb_bill.getItemBan();

                    /// Kiểm tra đồng bộ
                        if(!tb_dongbo.ktradongbo())
                        {
                            // When ktradongbo returns false, the command stops here, before a run
                            // record is added or any bill is read.
                            MessageBox.Show("Đang có lần đồng bộ!!!");
                            return;
                        }

                        /// Thêm lần đồng bộ mới
                        tb_dongbo DongBo=tb_dongbo.themlanDongBo();

                        /// Chuẩn bị danh sách lưu StoreDetalID cần lấy về ( Chức năng bên kia nếu thuộc bệnh viện càn tra thêm )
                        var ListStoreDetalId = new List<Guid>();
                        /// Lấy danh sách bill của lần đồng bộ
                    var BillData = tb_bill.getBillchuadongbo(DongBo.dongboiid);
                        // The count is set on the in-memory run record, the same object later
                        // handed to hoanthanhdongbo. It is also shown to the user before the copy
                        // starts.
                        DongBo.soluong = BillData.Count;
                    MessageBox.Show(DongBo.soluong.ToString());
                        /// Thêm bill dongbo
                    foreach (var ct in BillData)
                    {
                        // The insert runs to its end before the loop goes on (it is synchronous
                        // despite its name), and a failure throws into the catch block below.
                        tb_bill.insertBillDongBoAsync(ct);
                    }
                        // Bills of type 3 are the ones the remembered-price import creates, and
                        // the remembered-price query reads only this type. Here they are the
                        // source of the remembered price and representative for each store row.
                        var BillUpdateDapler = BillData.Where(x => x.billtypeid == 3).ToList();
                        /// Thêm danh sách lưu StoreDetalID
                        foreach (var StoreIDs in BillData.Select(x => x.billdetals.Select(y => y.billdetalstoredetalid)))
                        {
                            // Every detail of every bill adds its store id, so the list holds
                            // duplicates. Both later uses apply Distinct first. The list is filled
                            // before the bills are trimmed further down, so it covers the details
                            // that are later deleted as well.
                            ListStoreDetalId.AddRange(StoreIDs);
                        }
                        /// Lấy danh sách storedetal
                        var StoresDapler = tb_bill.GetStoredetals(ListStoreDetalId.Distinct().ToArray());
                        // Owner rows are fetched with Core_GetStoredetals using the owner ids of
                        // the rows just read. The array is not made distinct, so one owner id can
                        // appear many times.
                        var StoresOwder = tb_bill.Core_GetStoredetals(StoresDapler.Select(x => x.storedetal_ownerid).ToArray());
                        // First pass: only rows that are their own owner, where storedetal_ownerid
                        // equals storedetalid. They get their values here, so that the second pass
                        // can copy from them.
                        foreach (var item in StoresDapler) 
                        {
                            if (item.storedetal_ownerid == item.storedetalid)
                            {
                                // The type-3 bills are scanned in list order, and the first bill
                                // with a detail on this store row wins because of the break.
                                // Example: bills A then B both have a detail for row S, so S takes
                                // A's price and representative. If no bill matches, the row keeps
                                // its fetched values.
                                foreach(var Billpond in BillUpdateDapler)
                                {
                                    var BillDetalpond = Billpond.billdetals.FirstOrDefault(x => x.billdetalstoredetalid == item.storedetalid);
                                    if (BillDetalpond != null)
                                    {
                                        // sd_itemseries takes the remembered item price from the
                                        // matching detail, and the representative comes from that
                                        // detail's bill.
                                        item.sd_itemseries = BillDetalpond.billdetalitemprice;
                                        item.sd_representid = Billpond.representid;
                                        break;
                                    }
                                }
                                /// Thuốc bán có giá riêng
                                var MabDapler = DSThuoc.FirstOrDefault(x => x.itemid == item.sd_itemid);
                                // An item with itemselltypeid 1 overrides whatever was set above
                                // with the row's own sd_itempricevat. When the item is not found,
                                // the null-conditional gives null, the test fails, and nothing is
                                // overridden.
                                if (MabDapler?.itemselltypeid == 1)
                                {
                                    item.sd_itemseries = item.sd_itempricevat;
                                }
                            }
                        }
                        // Second pass: rows owned by another row copy price and representative
                        // from their owner. This relies on the first pass having already filled
                        // owners that are in StoresDapler.
                        foreach (var item in StoresDapler)
                        {
                            if (item.storedetal_ownerid != item.storedetalid)
                            {
                                // The owner is looked up first among the rows from
                                // Core_GetStoredetals. Only if it is not found there is
                                // StoresDapler searched, whose self-owned rows were updated in the
                                // first pass. If neither list has the owner, the row keeps its
                                // fetched values.
                                var Storepond = StoresOwder.FirstOrDefault(x => x.storedetalid == item.storedetal_ownerid);
                                if (Storepond != null)
                                {
                                    item.sd_itemseries = Storepond.sd_itemseries;
                                    item.sd_representid = Storepond.sd_representid;
                                }
                                else
                                {
                                    var StorepondDapler = StoresDapler.FirstOrDefault(x => x.storedetalid == item.storedetal_ownerid);
                                    if (StorepondDapler != null)
                                    {
                                        item.sd_itemseries = StorepondDapler.sd_itemseries;
                                        item.sd_representid = StorepondDapler.sd_representid;
                                    }
                                }
                                /// Thuốc bán có giá riêng
                                var MabDapler = DSThuoc.FirstOrDefault(x => x.itemid == item.sd_itemid);
                                // The same per-item override as in the first pass is applied after
                                // copying, so a row whose item has itemselltypeid 1 ends with its
                                // own sd_itempricevat instead of the owner's value.
                                if (MabDapler?.itemselltypeid == 1)
                                {
                                    item.sd_itemseries = item.sd_itempricevat;
                                }
                            }
                        }
                        // Cập nhật lại storedetail
                        Parallel.ForEach(StoresDapler, id =>
                        {
                            // Rows are written concurrently in no set order. For a single row,
                            // updateStoredetalBenhVien runs before updateStoredetalDongBo, and
                            // only when the row has a non-empty sd_contractdataid. An exception in
                            // any row comes out as an AggregateException and lands in the outer
                            // catch.
                            if (id.sd_contractdataid != Guid.Empty)
                            {
                                tb_bill.updateStoredetalBenhVien(id);
                            }
                            tb_bill.updateStoredetalDongBo(id);
                        });
                        /// Bệnh viện //////////////
                        var BillBenhVienNew = new List<tb_bill>();
                        // Collects billdetalid values, not bill ids, for every detail across all
                        // bills whose contractdataid is empty.
                        var DeleteIDs = new List<Guid>();
                        /// Thêm bill bệnh viện
                        foreach (var ct in BillData)
                        {
                            // Splits each bill's details into kept and dropped. This mutates the
                            // same bill objects that insertBillDongBoAsync already received
                            // earlier in the loop, so the sync copy saw the full detail list.
                            var BillDetalsnew = new List<tb_billdetal>();
                            foreach (var ctd in ct.billdetals)
                            {
                                // A detail counts as contract-linked when its contractdataid is
                                // not Guid.Empty.
                                if (ctd.contractdataid != Guid.Empty)
                                {
                                    BillDetalsnew.Add(ctd);
                                }
                                else
                                {
                                    DeleteIDs.Add(ctd.billdetalid);
                                }
                            }
                            // A bill keeps only its contract-linked details, and its total is
                            // rebuilt from them. Example: details of 100 and 50, where only the
                            // 100 has a contract, give a total of 100, and the 50's id goes to
                            // DeleteIDs. A bill with no contract-linked detail is not passed on,
                            // but all its detail ids are still in DeleteIDs.
                            if (BillDetalsnew.Count > 0)
                            {
                                ct.billtotalamountvat = BillDetalsnew.Sum(x => x.billdetalitemtotalamountvat);
                                ct.billdetals = BillDetalsnew;
                                BillBenhVienNew.Add(ct);
                            }
                        }


                        foreach (var ct in BillBenhVienNew)
                        {
                            // As with the sync insert, this call is synchronous, so a failure
                            // throws into the catch block before deletion and completion.
                            tb_bill.insertBillBenhVienAsync(ct);
                        }
                        // Receives the billdetalid values gathered above. It runs only after every
                        // insertBillBenhVienAsync call has returned.
                        tb_bill.deleteBill(DeleteIDs.ToArray());
                        // Thêm thời gian dữ liệu cũ được cập nhật
                        tb_bill.insertthoigian();
                    /// Xóa thuốc retail
                        tb_bill.DeleteStoredetals(ListStoreDetalId.Distinct().ToArray(), false);
                        // Reached only when every step above has succeeded. It receives the record
                        // whose soluong was set from the bill count.
                        tb_dongbo.hoanthanhdongbo(DongBo);
                        MessageBox.Show("Done!!!");
                }
                catch (Exception ex) 
                {
                    // ToString includes the exception type, message and stack trace, so inner
                    // AggregateException details from the parallel update are shown too.
                    MessageBox.Show(ex.ToString());
                }
            },
                    arg => true);
        }
        /// <summary>
        /// Calls action up to maxRetry times and stops at the first success. Between failed
        /// attempts it logs to the console and waits delayMs. The last failure is rethrown with
        /// throw, which keeps its stack trace. Example with the defaults: attempts 1 and 2 fail and
        /// wait 500 ms each, then attempt 3 either succeeds or throws. With maxRetry of 0 or less
        /// the loop body never runs, and the method returns without calling action.
        /// </summary>
        public async Task ExecuteWithRetryAsync(Func<Task> action, int maxRetry = 3, int delayMs = 500)
        {
            for (int i = 1; i <= maxRetry; i++)
            {
                try
                {
                    await action();
                    break; // thành công thì thoát loop
                }
                catch (Exception ex)
                {
                    if (i == maxRetry) throw; // lỗi lần cuối thì throw
                    Console.WriteLine($"Lỗi lần {i}: {ex.Message}, retry...");
                    await Task.Delay(delayMs);
                }
            }
        }
        /// <summary>
        /// Updates then optionally deletes remaining stock. Note the order: the update runs before
        /// the confirmation, so choosing Cancel still leaves every row updated and only skips the
        /// delete.
        /// </summary>
        public ICommand CommandXoaKho
        {
            get => new RelayCommand(o =>
            {
                // Rows from GetStoredetalDangCon are each passed to updateStoredetalBenhVien in
                // parallel, in no set order. An exception is not caught in this command.
                var StoreData = tb_bill.GetStoredetalDangCon();
                // Cập nhật lại storedetail
                Parallel.ForEach(StoreData, item =>
                {
                    tb_bill.updateStoredetalBenhVien(item);
                });

                if (MessageBox.Show("Xóa kho đang còn", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Called with an empty id array and true. The sync command calls the same
                    // method with its store ids and false.
                    tb_bill.DeleteStoredetals(new Guid[] { }, true);
                    MessageBox.Show("Done!!!");
                }

            },
                    arg => true);
        }
        /// <summary>
        /// Reads the sold-item list and calls insertItem for each item in parallel, in no set
        /// order. A failure in any item surfaces as an AggregateException that this command does
        /// not catch, and then Done is not shown.
        /// </summary>
        public ICommand CommandUpdateCatalog
        {
            get => new RelayCommand(o =>
            {
                var Items = tb_bill.getItemBan();
                Parallel.ForEach(Items, item =>
                {
                    tb_bill.insertItem(item);
                });                
                MessageBox.Show("Done!!!");
            },
                    arg => true);
        }
        /// <summary>
        /// ShowDialog is modal, so the command does not return until the window closes.
        /// </summary>
        public ICommand CommandNhapNho
        {
            get => new RelayCommand(o =>
            {
                var wd = new WindowNhapNho();

                wd.ShowDialog();
            },
                    arg => true);
        }
        /// <summary>
        /// Shows remembered prices in a PersonsViewModel grid with fixed columns and a PostgreSQL
        /// query over type-3 bill details.
        /// </summary>
        public ICommand CommandXemNho
        {
            get => new RelayCommand(o =>
            {
                // DISTINCT ON keeps the first row of each group in ORDER BY order. Because
                // billdetalid sorts descending inside each group, every item shows at most two
                // rows, one for each result of the contract comparison, each from the detail with
                // the highest billdetalid. The contractdataid column shows that comparison's
                // result instead of an id.
                var Vmsupplier = new PersonsViewModel(new[]{
                new ColumnDescriptor{ HeaderText="ID",DisplayMember="itemid"},
                new ColumnDescriptor{ HeaderText="Mã hàng hóa",DisplayMember="itemcode"},
                new ColumnDescriptor{ HeaderText="Tên hàng hóa",DisplayMember="itemname"},
                new ColumnDescriptor{ HeaderText="ID đại diện",DisplayMember="representid"},
                new ColumnDescriptor{ HeaderText="Mã đại diện",DisplayMember="representcode"},
                new ColumnDescriptor{ HeaderText="Tên đại diện",DisplayMember="representname"},
                new ColumnDescriptor{ HeaderText="Hợp đồng",DisplayMember="contractdataid"},
                new ColumnDescriptor{ HeaderText="Giá nhớ",DisplayMember="itemprice"},
                },
                                    @"SELECT DISTINCT ON ( billdetalitemid, contractdataid > '00000000-0000-0000-0000-000000000000'::uuid)
 billdetalitemid itemid, itemcode,itemname, supplierid, representid,rp_representcode representcode,rp_representname representname,billdetalitempricevat itempriceshow, 
contractdataid > '00000000-0000-0000-0000-000000000000'  contractdataid,billdetalitemprice itemprice,sd_itemsellprice itemsellprice
FROM tb_billdetal join tb_bill using (billid) left join tb_item on billdetalitemid = itemid left join tb_storedetal on storedetalid = billdetalstoredetalid where billtypeid = 3 ORDER BY 
billdetalitemid,
contractdataid > '00000000-0000-0000-0000-000000000000', billdetalid DESC;",
                                    "itemid",
                                    null
                                    );

                // The execute command is replaced so that it only closes the view. It is assigned
                // before init is called on the view model.
                Vmsupplier.CommandExecute = new RelayCommand(
                (o) => { Vmsupplier.Close(); },
                (arg) => true);
                Vmsupplier.init();
            },
                    arg => true);
        }
        /// <summary>
        /// Writes remembered prices to a new xlsx sheet with the layout that
        /// CommandImportExcelNhapNho reads back.
        /// </summary>
        public ICommand CommandExportExcelNhapNho
        {
            get => new RelayCommand(o =>
            {
                // Passes default(Guid) to GetLastPrice; the export writes every entry of the list
                // it returns.
                var rememberPrices = rememberPrice.GetLastPrice(default(Guid));
                var workbook = new XSSFWorkbook();
                var SheetMedicine = workbook.CreateSheet();
                // NPOI row indexes are zero-based. Index 1 holds the title, index 3 the readable
                // headers, index 4 the key row, and data starts at index 5.
                var row = SheetMedicine.CreateRow(1);
                row.CreateCell(0).SetCellValue("Mẫu nhập nhớ excel");

                row = SheetMedicine.CreateRow(3);
                ICell cell;
                string[] head = { "STT", "ID hàng hóa", "ID Đại diện", "Code Đại diện", "Họ tên Đại diện", "Giá nhớ", "Hợp đồng" };
                var col1 = 0;
                foreach (var c in head)
                {
                    cell = row.CreateCell(col1);
                    cell.SetCellValue(c);
                    col1++;
                }

                row = SheetMedicine.CreateRow(4);
                // These keys in row index 4 are what the import finds its columns by, so they must
                // match the strings passed to Excel.getIndex there.
                var headName = new string[] { "stt", "itemid", "representid", "representcode", "representname", "itemprice", "contract" };
                col1 = 0;
                foreach (var c in headName)
                {
                    cell = row.CreateCell(col1);
                    cell.SetCellValue(c);
                    col1++;
                }

                //ghi phần nội dung của file
                int r = 5;
                foreach (var rmp in rememberPrices)
                {
                    row = SheetMedicine.CreateRow(r);
                    // The STT column is r - 4, so the first data row at index 5 is numbered 1.
                    // Cell values are written in the same order as the key row.
                    var listCell = new object[] { r - 4, rmp.itemid, rmp.representid, rmp.representcode, rmp.representname,rmp.itemprice,rmp.contractdataid};
                    for (var i = 0; i < listCell.Length; i++)
                    {
                        Excel.setCellValue(row.CreateCell(i), listCell[i]);
                    }
                    r++;
                }

                var saveFile = new SaveFileDialog
                {
                    Filter = "Excel file (*.xlsx)|*.xlsx"
                };
                // Nothing is written when the dialog is cancelled; the built workbook is simply
                // dropped.
                if (saveFile.ShowDialog() == true)
                {
                    using var fs = new FileStream(saveFile.FileName, FileMode.Create, FileAccess.Write);
                    workbook.Write(fs, false);
                    fs.Close();
                    // Hands the saved path to Process.Start once the file stream is closed.
                    System.Diagnostics.Process.Start(saveFile.FileName);
                    MessageBox.Show("Đã hoàn thành");
                }
            },
                    arg => true);
        }
        /// <summary>
        /// Reads remembered prices from an xlsx sheet and inserts one type-3 bill per
        /// representative.
        /// </summary>
        public ICommand CommandImportExcelNhapNho
        {
            get => new RelayCommand(o =>
            {
                IWorkbook workbook;
                ISheet sheet;

                // A ConcurrentBag is used because rows are added from parallel loop bodies.
                var RememberPrices = new ConcurrentBag<rememberPrice>();
                var itemSelltypes = tb_itemselltype.getitemselltype();
                var itemTypes = tb_itemtype.getitemtype();
                var dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    using var fileStream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // The test is case-sensitive and looks only at the end of the name, so a name
                    // ending in XLSX is rejected. The stream is opened before this test, so a file
                    // that cannot be opened fails with an exception here, before any format check.
                    if (dialog.FileName.EndsWith("xlsx"))
                    {
                        workbook = new XSSFWorkbook(fileStream);
                        sheet = workbook.GetSheetAt(0);
                    }
                    else
                    {
                        MessageBox.Show("Sai định dạng file!!!");
                        return;
                    }
                    // Sử dụng biến để xác định số thứ tự hàng bắt đầu và cột theo từ khóa
                    var head = sheet.GetRow(4);
                    // Column indexes come from the key row at index 4, so columns may be in any
                    // order as long as the keys match the ones the export writes.
                    var stt = Excel.getIndex(head, "stt");
                    var ITEMID = Excel.getIndex(head, "itemid");
                    var REPRESENTID = Excel.getIndex(head, "representid");
                    var REPRESENTCODE = Excel.getIndex(head, "representcode");
                    var REPRESENTNAME = Excel.getIndex(head, "representname");
                    var ITEMPRICE = Excel.getIndex(head, "itemprice");
                    var CONTRACT = Excel.getIndex(head, "contract");

                    // LastRowNum is the zero-based index of the last row, not the number of data
                    // rows. Example: data in indexes 5 to 14 shows 14, though it holds 10 data
                    // rows. Cancel stops before any row is read.
                    if (MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    // Rows are parsed in parallel, so the order in the bag follows no row order.
                    // A row never created or with an empty item id is skipped. Any other row that
                    // fails Guid.Parse ends the whole loop with an exception, and in that case no
                    // bill is inserted.
                    Parallel.For(5, sheet.LastRowNum + 1, rowindex =>
                    {
                        var row = sheet.GetRow(rowindex);
                        if (row == null || Excel.getCellString(row, ITEMID) == "") return;
                        // The contract flag is true only when the CONTRACT cell reads as the
                        // number 1; every other value gives false. The price is read as a number
                        // and cast to decimal.
                        var rm= new rememberPrice
                        {
                            itemid= Guid.Parse(Excel.getCellString(row, ITEMID)),
                            representid= Guid.Parse(Excel.getCellString(row, REPRESENTID)),
                            representcode= Excel.getCellString(row, REPRESENTCODE),
                            representname= Excel.getCellString(row, REPRESENTNAME),
                            itemprice= (decimal)Excel.getCellNumber(row, ITEMPRICE),
                            contractdataid= (Excel.getCellNumber(row, CONTRACT)==1?true:false)
                        };
                        if(rm.itemid!=Guid.Empty)
                        {
                            RememberPrices.Add(rm);
                        }
                    });
                    // Groups by id, code and name together, so one id that appears with two
                    // different names gives two separate bills.
                    var CheckHienA = RememberPrices.GroupBy(x => new { x.representid, x.representcode, x.representname }).Select(g => new { g.Key.representid, g.Key.representcode, g.Key.representname });
                    foreach (var re in CheckHienA)
                    {
                        var newBill = new tb_bill
                        {
                            representid = re.representid,
                            rp_representcode = re.representcode,
                            rp_representname = re.representname,
                            billtypeid = 3
                        };
                        newBill.billdetals = new List<tb_billdetal>();
                        // Each group's details are taken again from the bag by matching all three
                        // key fields, in the bag's own order.
                        var dc = RememberPrices.Where(x => x.representid == re.representid && x.representcode == re.representcode && x.representname == re.representname);
                        foreach (var d in dc)
                        {
                            // A detail marked with a contract gets a new random contractdataid,
                            // and an unmarked one gets Guid.Empty. In the sync command's split,
                            // the first kind is kept and the second is deleted.
                            newBill.billdetals.Add(new tb_billdetal
                            {
                                billdetalitemid = d.itemid,
                                billdetalitemprice = d.itemprice,
                                contractdataid = d.contractdataid?Guid.NewGuid():Guid.Empty
                            });
                        }
                        // Bills are inserted one by one. An exception here is not caught in this
                        // command, and bills already inserted stay.
                        tb_bill.insertBill(newBill, newBill.billdetals);
                    }
                    MessageBox.Show("Xong");
                }
            },
                    arg => true);
        }
        /// <summary>
        /// Copies the chosen table. Each supported case reads every row from dcbanhang, shows the
        /// count, then executes the upsert once per row on dcCore and then once per row on
        /// dcBaoCao. The source connection stays open while both targets are written. A row that
        /// fails stops the command with an uncaught exception; rows written before it stay in
        /// place.
        /// </summary>
        public ICommand CommandCapNhatTuBan
        {
            get => new RelayCommand(o =>
            {
                switch (StringSelect)
                {
                    #region Item
                    case "Item":
                        // Rows are ordered by key, so the upserts run in key order on both
                        // targets.
                        var ItemGetSQL = $"select * from tb_item order by itemid";

                        using (var ItemGetConnec = dcbanhang.Connect())
                        {
                            // Dapper buffers the rows by default, so Count and both push loops
                            // enumerate the same loaded list rather than querying again.
                            var dataItemGets = ItemGetConnec.Query(ItemGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataItemGets.Count()}");

                            // Dapper fills each @name from the source row's column of the same
                            // name, so every named column must exist in the source table. ON
                            // CONFLICT on itemid overwrites every other listed column with the
                            // incoming values. Rows that exist only in the target are left alone,
                            // and running the copy again gives the same result.
                            var ItemPushSQL = "INSERT INTO tb_item" +
                                "(itemid, itemcode, itembarcode, itemname," +
                                " itemproperties, itemtypename, itemunit," +
                                " itemtag, itemcountry, itemcompany," +
                                " itemwrap, itemnumber, itemcanreturn," +
                                " itemquantity, itemenable, itemnote, " +
                                "itemstore, itemversion, itemshow, " +
                                "itemlevel, itemuse, itemcontent, " +
                                "itemtypeid, itemusermanual, itemselltypeid, itemstt20, itembidding,itemtl,warning,itemform,itemlifespan) " +
                                " VALUES(@itemid, @itemcode, @itembarcode, @itemname," +
                                " @itemproperties, @itemtypename, @itemunit," +
                                " @itemtag, @itemcountry, @itemcompany, " +
                                "@itemwrap, @itemnumber, @itemcanreturn," +
                                " @itemquantity, @itemenable, @itemnote," +
                                " @itemstore, @itemversion, @itemshow," +
                                " @itemlevel, @itemuse, @itemcontent," +
                                " @itemtypeid, @itemusermanual, @itemselltypeid, @itemstt20, @itembidding, @itemtl, @warning, @itemform, @itemlifespan) ON CONFLICT (itemid) DO UPDATE" +
                                " SET itemcode = excluded.itemcode, itembarcode = excluded.itembarcode, itemname = excluded.itemname, itemproperties = excluded.itemproperties, itemtypename = excluded.itemtypename, itemunit = excluded.itemunit, itemtag = excluded.itemtag, itemcountry = excluded.itemcountry, " +
                                "itemcompany = excluded.itemcompany, itemwrap = excluded.itemwrap, itemnumber = excluded.itemnumber, itemcanreturn = excluded.itemcanreturn, itemquantity = excluded.itemquantity, " +
                                "itemenable = excluded.itemenable, itemnote = excluded.itemnote, itemstore = excluded.itemstore, itemversion = excluded.itemversion, itemshow = excluded.itemshow, itemlevel = excluded.itemlevel, " +
                                "itemuse = excluded.itemuse, itemcontent = excluded.itemcontent, itemtypeid = excluded.itemtypeid, itemusermanual = excluded.itemusermanual, itemselltypeid = excluded.itemselltypeid, " +
                                "itemstt20 = excluded.itemstt20, itembidding = excluded.itembidding, itemtl = excluded.itemtl,warning = excluded.warning,itemform = excluded.itemform,itemlifespan = excluded.itemlifespan;";
                            using (var ItemPushConnec = dcCore.Connect())
                            {
                                foreach (object dataItem in dataItemGets)
                                {
                                    ItemPushConnec.Execute(ItemPushSQL, dataItem);
                                }
                            }
                            // The same statement goes to the second target, so both targets end
                            // with the same values for every copied row.
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataItem in dataItemGets)
                                {
                                    BaoCaoCon.Execute(ItemPushSQL, dataItem);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Item
                    #region ItemTag
                    case "ItemTag":
                        // Same read-and-upsert pattern as Item, keyed on itemtagid.
                        var ItemTagGetSQL = $"select * from tb_itemtag order by itemtagid";

                        using (var ItemTagGetConnec = dcbanhang.Connect())
                        {
                            var dataItemTagGets = ItemTagGetConnec.Query(ItemTagGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataItemTagGets.Count()}");

                            var ItemTagPushSQL = "INSERT INTO public.tb_itemtag(" +
                                "itemtagid, itemtagdate, itemtagvalue, " +
                                "itemtagcolor, itemtagcheck) " +
                                "VALUES(@itemtagid, @itemtagdate, @itemtagvalue, @itemtagcolor, @itemtagcheck) ON CONFLICT (itemtagid) DO UPDATE" +
                                " SET itemtagdate = excluded.itemtagdate, itemtagvalue = excluded.itemtagvalue, itemtagcolor = excluded.itemtagcolor, itemtagcheck = excluded.itemtagcheck;";
                            using (var ItemTagPushConnec = dcCore.Connect())
                            {
                                foreach (object dataItemTag in dataItemTagGets)
                                {
                                    ItemTagPushConnec.Execute(ItemTagPushSQL, dataItemTag);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataItemTag in dataItemTagGets)
                                {
                                    BaoCaoCon.Execute(ItemTagPushSQL, dataItemTag);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion ItemTag
                    #region User
                    case "User":
                        // Same pattern keyed on userid. Every listed column, the stored password
                        // column included, is overwritten from the source on conflict.
                        var UserGetSQL = $"select * from tb_user order by userid";

                        using (var UserGetConnec = dcbanhang.Connect())
                        {
                            var dataUserGets = UserGetConnec.Query(UserGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataUserGets.Count()}");

                            var UserPushSQL = "INSERT INTO tb_user(userid, usercode, userpassword, usertypeid, userisdocter, username, usercode2, user2id, usergroup, usergroupid, userphonenumber)" +
                                " VALUES(@userid, @usercode, @userpassword, @usertypeid, @userisdocter, @username, @usercode2, @user2id, @usergroup, @usergroupid, @userphonenumber) ON CONFLICT" +
                                " (userid) DO UPDATE SET usercode = excluded.usercode, userpassword = excluded.userpassword, usertypeid = excluded.usertypeid, userisdocter = excluded.userisdocter, " +
                                "username = excluded.username, usercode2 = excluded.usercode2, user2id = excluded.user2id, usergroup = excluded.usergroup, usergroupid = excluded.usergroupid, userphonenumber = excluded.userphonenumber;";
                            using (var UserPushConnec = dcCore.Connect())
                            {
                                foreach (object dataUser in dataUserGets)
                                {
                                    UserPushConnec.Execute(UserPushSQL, dataUser);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataUser in dataUserGets)
                                {
                                    BaoCaoCon.Execute(UserPushSQL, dataUser);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion User
                    #region Agentgroup
                    case "Agentgroup":
                        // The case label is Agentgroup, but the table read and written is
                        // tb_group, keyed on groupid.
                        var AgentgroupGetSQL = $"select * from tb_group order by groupid";

                        using (var AgentgroupGetConnec = dcbanhang.Connect())
                        {
                            var dataAgentgroupGets = AgentgroupGetConnec.Query(AgentgroupGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataAgentgroupGets.Count()}");

                            var AgentgroupPushSQL = "INSERT INTO tb_group(groupid, groupname, groupcode) " +
                                " VALUES(@groupid, @groupname, @groupcode) ON CONFLICT (groupid) DO UPDATE" +
                                " SET  groupname = excluded.groupname, groupcode = excluded.groupcode;";
                            using (var AgentgroupPushConnec = dcCore.Connect())
                            {
                                foreach (object dataAgentgroup in dataAgentgroupGets)
                                {
                                    AgentgroupPushConnec.Execute(AgentgroupPushSQL, dataAgentgroup);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataAgentgroup in dataAgentgroupGets)
                                {
                                    BaoCaoCon.Execute(AgentgroupPushSQL, dataAgentgroup);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Agentgroup
                    #region Supplier
                    case "Supplier":
                        // Same pattern keyed on supplierid, with all ten other listed columns
                        // replaced on conflict.
                        var SupplierGetSQL = $"select * from tb_supplier order by supplierid";

                        using (var SupplierGetConnec = dcbanhang.Connect())
                        {
                            var dataSupplierGets = SupplierGetConnec.Query(SupplierGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataSupplierGets.Count()}");

                            var SupplierPushSQL = "INSERT INTO tb_supplier" +
                                "(supplierid, suppliercode, suppliername, supplieraddress, supplierphonenumber, representative, resentativeposition, supplierbankaccount, suppliertaxcode, supplierbankname, powerofattorney) " +
                                " VALUES(@supplierid, @suppliercode, @suppliername, @supplieraddress, @supplierphonenumber, @representative, @resentativeposition, @supplierbankaccount, @suppliertaxcode, @supplierbankname, @powerofattorney) ON CONFLICT (supplierid) DO UPDATE" +
                                " SET  suppliercode = excluded.suppliercode, suppliername = excluded.suppliername, supplieraddress = excluded.supplieraddress, supplierphonenumber = excluded.supplierphonenumber, representative = excluded.representative, " +
                                "resentativeposition = excluded.resentativeposition, supplierbankaccount = excluded.supplierbankaccount, suppliertaxcode = excluded.suppliertaxcode, supplierbankname = excluded.supplierbankname, powerofattorney = excluded.powerofattorney;";
                            using (var SupplierPushConnec = dcCore.Connect())
                            {
                                foreach (object dataSupplier in dataSupplierGets)
                                {
                                    SupplierPushConnec.Execute(SupplierPushSQL, dataSupplier);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataSupplier in dataSupplierGets)
                                {
                                    BaoCaoCon.Execute(SupplierPushSQL, dataSupplier);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Supplier
                    #region Warehouse
                    case "Warehouse":
                        // Same pattern keyed on warehouseid. The userids column is copied as the
                        // source driver returns it.
                        var WarehouseGetSQL = $"select * from tb_warehouse order by warehouseid";

                        using (var WarehouseGetConnec = dcbanhang.Connect())
                        {
                            var dataWarehouseGets = WarehouseGetConnec.Query(WarehouseGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataWarehouseGets.Count()}");

                            var WarehousePushSQL = "INSERT INTO tb_warehouse(warehouseid, warehousecode, warehousename, warehousekeeper, warehousetypeid, userids) " +
                                " VALUES(@warehouseid, @warehousecode, @warehousename, @warehousekeeper, @warehousetypeid, @userids) ON CONFLICT (warehouseid) DO UPDATE" +
                                " SET  warehousecode = excluded.warehousecode, warehousename = excluded.warehousename, warehousekeeper = excluded.warehousekeeper, " +
                                "warehousetypeid = excluded.warehousetypeid, userids = excluded.userids;";
                            using (var WarehousePushConnec = dcCore.Connect())
                            {
                                foreach (object dataWarehouse in dataWarehouseGets)
                                {
                                    WarehousePushConnec.Execute(WarehousePushSQL, dataWarehouse);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataWarehouse in dataWarehouseGets)
                                {
                                    BaoCaoCon.Execute(WarehousePushSQL, dataWarehouse);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Warehouse
                    #region Storedetal
                    case "Storedetal":
                        // This choice copies nothing and only shows a message. The same holds for
                        // Bill and Billdetal below.
                        MessageBox.Show("Làm gì có");
                        break;
                    #endregion Storedetal
                    #region Contract
                    case "Contract":
                        // Same pattern keyed on contractid. contract_masterid is copied like any
                        // other column, with no ordering by master first.
                        var ContractGetSQL = $"select * from tb_contract order by contractid";

                        using (var ContractGetConnec = dcbanhang.Connect())
                        {
                            var dataContractGets = ContractGetConnec.Query(ContractGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataContractGets.Count()}");

                            var ContractPushSQL = "INSERT INTO tb_contract" +
                                "(contractid, contractdate, supplierid, ct_suppliercode, ct_suppliername, ct_supplieraddress, ct_supplierphonenumber, ct_representative, ct_resentativeposition, ct_supplierbankaccount, ct_suppliertaxcode, contracteffectivedate, contractexpirydate, ct_authority, contractsubtotal, contractvatrate, contractvatamount, contracttotalamount, contractpaymentmethod, contractform, contractserialno, contractinvoiceno, contractenable, contractcode, ct_supplierbankname, ct_decision, ct_decisiondate, contract_masterid, contracttypeid) " +
                                " VALUES(@contractid, @contractdate, @supplierid, @ct_suppliercode, @ct_suppliername, @ct_supplieraddress, @ct_supplierphonenumber, @ct_representative, @ct_resentativeposition, @ct_supplierbankaccount, @ct_suppliertaxcode, @contracteffectivedate, @contractexpirydate, @ct_authority, @contractsubtotal, @contractvatrate, @contractvatamount, @contracttotalamount, @contractpaymentmethod, @contractform, @contractserialno, @contractinvoiceno, @contractenable, @contractcode, @ct_supplierbankname, @ct_decision, @ct_decisiondate, @contract_masterid, @contracttypeid) ON CONFLICT (contractid) DO UPDATE" +
                                " SET  contractdate = excluded.contractdate, supplierid = excluded.supplierid, ct_suppliercode = excluded.ct_suppliercode, ct_suppliername = excluded.ct_suppliername, ct_supplieraddress = excluded.ct_supplieraddress, ct_supplierphonenumber = excluded.ct_supplierphonenumber, ct_representative = excluded.ct_representative, ct_resentativeposition = excluded.ct_resentativeposition, ct_supplierbankaccount = excluded.ct_supplierbankaccount, ct_suppliertaxcode = excluded.ct_suppliertaxcode, contracteffectivedate = excluded.contracteffectivedate, contractexpirydate = excluded.contractexpirydate, ct_authority = excluded.ct_authority, contractsubtotal = excluded.contractsubtotal, contractvatrate = excluded.contractvatrate, contractvatamount = excluded.contractvatamount, contracttotalamount = excluded.contracttotalamount, contractpaymentmethod = excluded.contractpaymentmethod, contractform = excluded.contractform, contractserialno = excluded.contractserialno, contractinvoiceno = excluded.contractinvoiceno, contractenable = excluded.contractenable, contractcode = excluded.contractcode, ct_supplierbankname = excluded.ct_supplierbankname, ct_decision = excluded.ct_decision, ct_decisiondate = excluded.ct_decisiondate, contract_masterid = excluded.contract_masterid, contracttypeid =  excluded.contracttypeid;";
                            using (var ContractPushConnec = dcCore.Connect())
                            {
                                foreach (object dataContract in dataContractGets)
                                {
                                    ContractPushConnec.Execute(ContractPushSQL, dataContract);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataContract in dataContractGets)
                                {
                                    BaoCaoCon.Execute(ContractPushSQL, dataContract);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Contract
                    #region Contractdata
                    case "Contractdata":
                        // Same pattern keyed on contractdataid. Rows are upserted in id order,
                        // independent of whether their contract was copied first.
                        var ContractdataGetSQL = $"select * from tb_contractdata order by contractdataid";

                        using (var ContractdataGetConnec = dcbanhang.Connect())
                        {
                            var dataContractdataGets = ContractdataGetConnec.Query(ContractdataGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataContractdataGets.Count()}");

                            var ContractdataPushSQL = "INSERT INTO tb_contractdata(contractdataid, contractid, ctd_no, ctd_itemname, ctd_itemunit, ctd_itemquantity, ctd_itemprice, ctd_itemtotalamount, itemid, ctd_itemquantityimported, ctd_matrungthau, ctd_typeid, ctd_masterid, ctd_itemoldprice) " +
                                " VALUES(@contractdataid, @contractid, @ctd_no, @ctd_itemname, @ctd_itemunit, @ctd_itemquantity, @ctd_itemprice, @ctd_itemtotalamount, @itemid, @ctd_itemquantityimported, @ctd_matrungthau, @ctd_typeid, @ctd_masterid, @ctd_itemoldprice) ON CONFLICT (contractdataid)" +
                                " DO UPDATE SET contractid = excluded.contractid, ctd_no = excluded.ctd_no, ctd_itemname = excluded.ctd_itemname, ctd_itemunit = excluded.ctd_itemunit, ctd_itemquantity = excluded.ctd_itemquantity, " +
                                "ctd_itemprice = excluded.ctd_itemprice, ctd_itemtotalamount = excluded.ctd_itemtotalamount, itemid = excluded.itemid, ctd_itemquantityimported = excluded.ctd_itemquantityimported, ctd_matrungthau = excluded.ctd_matrungthau, " +
                                "ctd_typeid = excluded.ctd_typeid, ctd_masterid = excluded.ctd_masterid, ctd_itemoldprice = excluded.ctd_itemoldprice;";
                            using (var ContractdataPushConnec = dcCore.Connect())
                            {
                                foreach (object dataContractdata in dataContractdataGets)
                                {
                                    ContractdataPushConnec.Execute(ContractdataPushSQL, dataContractdata);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataContractdata in dataContractdataGets)
                                {
                                    BaoCaoCon.Execute(ContractdataPushSQL, dataContractdata);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Contractdata
                    #region Tender
                    case "Tender":
                        // Same pattern keyed on tenderid.
                        var TenderGetSQL = $"select * from tb_tender order by tenderid";

                        using (var TenderGetConnec = dcbanhang.Connect())
                        {
                            var dataTenderGets = TenderGetConnec.Query(TenderGetSQL);
                            MessageBox.Show($"Tổng cộng: {dataTenderGets.Count()}");

                            var TenderPushSQL = "INSERT INTO tb_tender(tenderid, tendercontract, tendercontracteffectivedate, tendercontractexpirydate, tendertype, tendernote, itemid, tenderprice, tendercongbo, tendermaib) " +
                                " VALUES(@tenderid, @tendercontract, @tendercontracteffectivedate, @tendercontractexpirydate, @tendertype, @tendernote, @itemid, @tenderprice, @tendercongbo, @tendermaib) ON CONFLICT (tenderid) DO UPDATE" +
                                " SET tendercontract = excluded.tendercontract, tendercontracteffectivedate = excluded.tendercontracteffectivedate, tendercontractexpirydate = excluded.tendercontractexpirydate, tendertype = excluded.tendertype, " +
                                "tendernote = excluded.tendernote, itemid = excluded.itemid, tenderprice = excluded.tenderprice, tendercongbo = excluded.tendercongbo, tendermaib = excluded.tendermaib;";
                            using (var TenderPushConnec = dcCore.Connect())
                            {
                                foreach (object dataTender in dataTenderGets)
                                {
                                    TenderPushConnec.Execute(TenderPushSQL, dataTender);
                                }
                            }
                            using (var BaoCaoCon = dcBaoCao.Connect())
                            {
                                foreach (object dataTender in dataTenderGets)
                                {
                                    BaoCaoCon.Execute(TenderPushSQL, dataTender);
                                }
                            }
                        }
                        MessageBox.Show("Done");
                        break;
                    #endregion Tender
                    #region Bill
                    case "Bill":
                        MessageBox.Show("Làm gì có");
                        break;
                    #endregion Bill
                    #region Billdetal
                    case "Billdetal":
                        MessageBox.Show("Làm gì có");
                        break;
                    #endregion Billdetal
                    // None of the names set by the constructor reaches this branch. Any other
                    // non-blank value of StringSelect does nothing.
                    default:
                            break;
                }
            },
                    arg => string.IsNullOrWhiteSpace(StringSelect) == false);
        }
        /// <summary>
        /// The names offered for selection. Each one matches a case label in CommandCapNhatTuBan.
        /// </summary>
        public string[] StringArray
        {
            get { return _StringArray; }
            set { SetProperty(ref _StringArray, value); }
        }
        /// <summary>
        /// The chosen table name. Setting it raises change notice through SetProperty.
        /// </summary>
        public string StringSelect
        {
            get { return _StringSelect; }
            set { SetProperty(ref _StringSelect, value); }
        }
        public UCAdminDongBoVM()
        {
            // Fills the selectable names in the same order as the switch cases, including the
            // three that only show a message.
            StringArray = new[]{"Item",
                "ItemTag","User","Agentgroup"
                ,"Supplier","Warehouse","Storedetal",
                "Contract","Contractdata","Tender","Bill","Billdetal"
            };
        }
    }

}
