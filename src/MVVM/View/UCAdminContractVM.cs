/*
 * Backs the admin contract screen. It keeps every contract loaded at construction, a filtered view
 * of them driven by the search text, and the selected contract. The report and appendix commands
 * act only on a selected contract of type 1. The appendix commands open dialogs with a new
 * contract that copies the selected one's supplier fields and points back to it through
 * contract_masterid. Export writes all contract detail rows to an xlsx sheet with field keys in
 * row 4. Import finds its columns by those same keys, checks each data row from row 5 against the
 * supplier and item records, inserts grouped contracts only when every row passed, and offers the
 * workbook back with a result column.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Properties store their values through SetProperty from ModelBase. The commands are
    /// expression-bodied, so each read of a command property builds a new RelayCommand.
    /// </summary>
    public class UCAdminContractVM : ModelBase
    {
        /// <summary>
        /// The full list, read once from tb_contract.getAllContract in the constructor; no command
        /// here reassigns it.
        /// </summary>
        private IEnumerable<tb_contract> _contracts;
        public IEnumerable<tb_contract> contracts
        {
            get => _contracts;
            set
            {
                SetProperty(ref _contracts, value);
            }
        }

        /// <summary>
        /// What the view lists: either the same sequence as contracts or a deferred Where over it,
        /// rebuilt by setContractShow whenever the search text changes.
        /// </summary>
        private IEnumerable<tb_contract> _showcontracts;

        public IEnumerable<tb_contract> showcontracts
        {
            get => _showcontracts;
            set
            {
                SetProperty(ref _showcontracts, value);
            }
        }

        /// <summary>
        /// The selected contract. Every command except add, export and import reads it and is
        /// enabled only when it is non-null with contracttypeid 1.
        /// </summary>
        private tb_contract _contract;

        public tb_contract contract
        {
            get => _contract;
            set
            {
                SetProperty(ref _contract, value);
            }
        }

        private string _findItem;

        public string findItem
        {
            get => _findItem;
            set
            {
                SetProperty(ref _findItem, value);
                // Runs after SetProperty so setContractShow sees the new text; called before the
                // store, it would filter by the old value.
                setContractShow();
            }
        }
        public UCAdminContractVM()
        {
            // contracts must be loaded before setContractShow reads it; with findItem still null,
            // showcontracts starts as the full list.
            contracts = tb_contract.getAllContract();
            setContractShow();
        }
        private void setContractShow()
        {
            // Null, empty or whitespace-only text, such as "  ", shows every contract unfiltered.
            if (string.IsNullOrWhiteSpace(findItem))
            {
                showcontracts = contracts;
            }
            else
            {
                // Where is lazy and its lambda reads the findItem property, so filter runs again
                // on every enumeration by the view, each time with the current text; the matching
                // rule itself lives in tb_contract.filter.
                showcontracts = contracts.Where(x => x.filter(findItem));
            }
        }
        /// <summary>
        /// Opens the contract dialog on a new contract preset to contracttypeid 1, the type every
        /// other selection-based command requires; always enabled.
        /// </summary>
        public ICommand CommandAddContract => new RelayCommand(obj =>
        {
            Dialog.WindowContractVM w = new Dialog.WindowContractVM(new tb_contract() { contracttypeid = 1 });
            w.ShowDialog();
        }, arg => true);
        /// <summary>
        /// The report record is looked up once, by a fixed id, when the view model is built,
        /// because field initializers run before the constructor body.
        /// </summary>
        private tb_report rp = tb_report.getReportById(Guid.Parse("019dcc9d-4c68-7439-a17d-e4020087853f"));
        /// <summary>
        /// Hands the report rp and the selected contract to the detail-report window; enabled only
        /// for a selected type 1 contract.
        /// </summary>
        public ICommand CommandShowContract => new RelayCommand(obj =>
        {
            Dialog.WindowBaoCaoChiTietVM w = new Dialog.WindowBaoCaoChiTietVM(rp, contract);
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// A second report, looked up the same way, used for the appendix view of the selected
        /// contract.
        /// </summary>
        private tb_report rpap = tb_report.getReportById(Guid.Parse("019dcf68-3710-7853-8c4c-f979b0fe6fc7"));
        public ICommand CommandShowAppendixContract => new RelayCommand(obj =>
        {
            Dialog.WindowBaoCaoChiTietVM w = new Dialog.WindowBaoCaoChiTietVM(rpap, contract);
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// The type 2 appendix goes through its own dialog, which receives the selected contract
        /// itself rather than a prepared copy like the ones the type 3 to 5 commands build.
        /// </summary>
        public ICommand CommandAddContractAppendixTypeid2 => new RelayCommand(obj =>
        {
            Dialog.WindowContractAppendix w = new Dialog.WindowContractAppendix(contract);
            w.ShowDialog();
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// Builds a new type 3 contract pre-filled from the selected one. The expiry date and
        /// supplier snapshot fields are copied, and contract_masterid is set to the selected
        /// contract's id so the new record points back to it.
        /// </summary>
        public ICommand CommandAddContractAppendixTypeid3 => new RelayCommand(obj =>
        {
            // Reads the backing field _contract directly; the predicate below requires it to be
            // non-null with type 1 for the command to be enabled.
            tb_contract ct = new tb_contract()
            {
                contractid = _contract.contractid,
                contractexpirydate = _contract.contractexpirydate,
                ct_suppliername = _contract.ct_suppliername,
                supplierid = _contract.supplierid,
                ct_suppliercode = _contract.ct_suppliercode,
                ct_suppliertaxcode = _contract.ct_suppliertaxcode,
                ct_supplierbankname = _contract.ct_supplierbankname,
                ct_supplieraddress = _contract.ct_supplieraddress,
                ct_supplierphonenumber = _contract.ct_supplierphonenumber,
                ct_representative = _contract.ct_representative,
                ct_resentativeposition = _contract.ct_resentativeposition,
                ct_authority = _contract.ct_authority,
                ct_supplierbankaccount = _contract.ct_supplierbankaccount,
                ct_decision = _contract.ct_decision,
                contract_masterid = _contract.contractid,
                contracttypeid = 3
            };
            Dialog.WindowContractVM w = new Dialog.WindowContractVM(ct);
            w.ShowDialog();
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// The same copy as the type 3 command, differing only in contracttypeid 4; a field added
        /// to one copy has to be added to the other two as well.
        /// </summary>
        public ICommand CommandAddContractAppendixTypeid4 => new RelayCommand(obj =>
        {
            tb_contract ct = new tb_contract()
            {
                contractid = _contract.contractid,
                contractexpirydate = _contract.contractexpirydate,
                ct_suppliername = _contract.ct_suppliername,
                supplierid = _contract.supplierid,
                ct_suppliercode = _contract.ct_suppliercode,
                ct_suppliertaxcode = _contract.ct_suppliertaxcode,
                ct_supplierbankname = _contract.ct_supplierbankname,
                ct_supplieraddress = _contract.ct_supplieraddress,
                ct_supplierphonenumber = _contract.ct_supplierphonenumber,
                ct_representative = _contract.ct_representative,
                ct_resentativeposition = _contract.ct_resentativeposition,
                ct_authority = _contract.ct_authority,
                ct_supplierbankaccount = _contract.ct_supplierbankaccount,
                ct_decision = _contract.ct_decision,
                contract_masterid = _contract.contractid,
                contracttypeid = 4
            };
            Dialog.WindowContractVM w = new Dialog.WindowContractVM(ct);
            w.ShowDialog();
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// Type 5 variant of the same copy; the three initializers match field for field apart from
        /// contracttypeid.
        /// </summary>
        public ICommand CommandAddContractAppendixTypeid5 => new RelayCommand(obj =>
        {
            tb_contract ct = new tb_contract()
            {
                contractid = _contract.contractid,
                contractexpirydate = _contract.contractexpirydate,
                ct_suppliername = _contract.ct_suppliername,
                supplierid = _contract.supplierid,
                ct_suppliercode = _contract.ct_suppliercode,
                ct_suppliertaxcode = _contract.ct_suppliertaxcode,
                ct_supplierbankname = _contract.ct_supplierbankname,
                ct_supplieraddress = _contract.ct_supplieraddress,
                ct_supplierphonenumber = _contract.ct_supplierphonenumber,
                ct_representative = _contract.ct_representative,
                ct_resentativeposition = _contract.ct_resentativeposition,
                ct_authority = _contract.ct_authority,
                ct_supplierbankaccount = _contract.ct_supplierbankaccount,
                ct_decision = _contract.ct_decision,
                contract_masterid = _contract.contractid,
                contracttypeid = 5
            };
            Dialog.WindowContractVM w = new Dialog.WindowContractVM(ct);
            w.ShowDialog();
        }, arg =>
        {
            if (contract == null) return false;
            if (contract.contracttypeid != 1) return false;
            return true;
        });
        /// <summary>
        /// Export builds the whole sheet in memory first and only then asks where to save, so
        /// cancelling the dialog discards the work.
        /// </summary>
        public ICommand CommandExportExcel => new RelayCommand(obj =>
        {
            // Each item is read through dynamic member access, so a property missing from what
            // DynamicContract returns fails at runtime when its row is built, not at compile time.
            var ds = tb_contract.DynamicContract();
            var xssfWorkbook = new XSSFWorkbook();
            var sheet = xssfWorkbook.CreateSheet();
            // Layout, in zero-based NPOI row indexes: title in row 1, display headers in row 3,
            // field keys in row 4, data from row 5. The import relies on rows 4 and 5 of this
            // layout.
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("Báo cáo Hàng hóa");
            row = sheet.CreateRow(3);
            NPOI.SS.UserModel.ICell cell = null;
            var indexcell = 0;
            // Display headers, one per column; their order has to match the key list below and the
            // dt array, column for column.
            foreach (var t in new string[]{ "STT" ,"ID hợp đồng","ID nhà cung cấp","Quyết định trúng thầu","Ngày quyết định","Mã nhà cung cấp","Tên nhà cung cấp","Địa chỉ", "Mã số thuế","Số điện thoại","Số tài khoản","Tại ngân hàng","Đại diện","Vị trí","Ủy quyền" ,"Mã hợp đồng","Bên A","Nội dung","Ngày hiệu lực","Ngày kết thúc","ID Hàng hóa","Mã hàng hóa trúng thầu","Tên hàng hóa","Đơn vị tính","Giá hợp đồng","Số lượng","Tổng tiền" ,"Đã nhập"})
            {
                cell = row.CreateCell(indexcell);
                cell.SetCellValue(t);
                indexcell++;
            }
            row = sheet.CreateRow(4);
            indexcell = 0;
            // Field keys that CommandImportExcel looks up by name with Excel.getIndex; renaming
            // one here breaks that column when the file is imported again.
            foreach (var t in new string[] { "stt", "contractid", "supplierid", "ct_decision", "ct_decisiondate", "ct_suppliercode", "ct_suppliername", "ct_supplieraddress", "ct_suppliertaxcode", "ct_supplierphonenumber", "ct_supplierbankaccount", "ct_supplierbankname", "ct_representative", "ct_resentativeposition", "ct_authority", "contractcode", "contractauthority", "contractcontent", "contracteffectivedate", "contractexpirydate", "itemid", "ctd_matrungthau", "ctd_itemname", "ctd_itemunit", "ctd_itemprice", "ctd_itemquantity", "ctd_itemtotalamount", "ctd_itemquantityimported" })
            {
                cell = row.CreateCell(indexcell);
                cell.SetCellValue(t);
                indexcell++;
            }
            // From here indexcell counts sheet rows starting at 5, so the STT value indexcell - 4
            // numbers data rows from 1: the first item lands in row 5 with STT 1, the tenth in row
            // 14 with STT 10.
            indexcell = 5;
            foreach (dynamic t in ds)
            {
                row = sheet.CreateRow(indexcell);
                // Dates become day/month/year strings, and a null date gives null through ?.; all
                // other values go to Excel.setCellValue unchanged.
                var dt = new object[] {
                    indexcell - 4,
                    t.contractid,
                    t.supplierid,
                    t.ct_decision,
                    t.ct_decisiondate?.ToString("dd/MM/yyyy"),
                    t.ct_suppliercode,
                    t.ct_suppliername,
                    t.ct_supplieraddress,
                    t.ct_suppliertaxcode,
                    t.ct_supplierphonenumber,
                    t.ct_supplierbankaccount,
                    t.ct_supplierbankname,
                    t.ct_representative,
                    t.ct_resentativeposition,
                    t.ct_authority,
                    t.contractcode,
                    t.contractauthority,
                    t.contractcontent,
                    t.contracteffectivedate?.ToString("dd/MM/yyyy"),
                    t.contractexpirydate?.ToString("dd/MM/yyyy"),
                    t.itemid,
                    t.ctd_matrungthau,
                    t.ctd_itemname,
                    t.ctd_itemunit,
                    t.ctd_itemprice,
                    t.ctd_itemquantity,
                    t.ctd_itemtotalamount,
                    t.ctd_itemquantityimported };
                // Cell i takes dt[i], so dt's order has to follow the header and key rows.
                for (int i = 0; i < dt.Length; i++)
                {
                    Excel.setCellValue(row.CreateCell(i), dt[i]);
                }


                indexcell++;
            }
            // The filter limits the dialog to .xlsx, which matches the XSSF workbook being
            // written.
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
            d.Filter = "Excel file (*.xlsx)|*.xlsx";
            if (d.ShowDialog().Value)
            {
                // FileMode.Create replaces an existing file of the same name.
                FileStream fileStream = new FileStream(d.FileName, FileMode.Create, FileAccess.Write); ;
                xssfWorkbook.Write(fileStream, false);
                fileStream.Close();
                // The saved path goes to Process.Start before the completion message appears.
                Process.Start(d.FileName);
                MessageBox.Show("Đã hoàn thành");
            }
        }, arg => true);
        /// <summary>
        /// The import picks a file, maps columns by the key row, and asks for confirmation. It then
        /// validates every data row in parallel, inserts only if all rows passed, and saves the
        /// annotated workbook.
        /// </summary>
        public ICommand CommandImportExcel => new RelayCommand(obj =>
        {
            Microsoft.Win32.OpenFileDialog od = new Microsoft.Win32.OpenFileDialog();
            if (od.ShowDialog().Value)
            {
                NPOI.SS.UserModel.ISheet sheet;
                NPOI.XSSF.UserModel.XSSFWorkbook hssfwb;
                using (var file = new System.IO.FileStream(od.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    // Only the file name's ending is checked, so any name ending in xlsx is parsed
                    // as an XSSF workbook; anything else stops with a format message before
                    // reading.
                    if (od.FileName.EndsWith("xlsx"))
                    {
                        // The workbook is built while the stream is open. After the using block
                        // only the in-memory workbook is used, and that is what gets annotated and
                        // saved at the end.
                        hssfwb = new NPOI.XSSF.UserModel.XSSFWorkbook(file);
                        sheet = hssfwb.GetSheetAt(0);
                    }
                    else
                    {
                        MessageBox.Show("Sai định dạng file!!!");
                        return;
                    }
                }
                // Row 4 is the key row written by CommandExportExcel. Each Excel.getIndex call
                // maps a key name to its column, so the columns can sit in any order in the file.
                var c = sheet.GetRow(4);

                int stt = Excel.getIndex(c, "stt");
                int supplierid = Excel.getIndex(c, "supplierid");
                int ct_decision = Excel.getIndex(c, "ct_decision");
                int ct_decisiondate = Excel.getIndex(c, "ct_decisiondate");
                int ct_suppliercode = Excel.getIndex(c, "ct_suppliercode");
                int ct_suppliername = Excel.getIndex(c, "ct_suppliername");
                int ct_supplieraddress = Excel.getIndex(c, "ct_supplieraddress");
                int ct_suppliertaxcode = Excel.getIndex(c, "ct_suppliertaxcode");
                int ct_supplierphonenumber = Excel.getIndex(c, "ct_supplierphonenumber");
                int ct_supplierbankaccount = Excel.getIndex(c, "ct_supplierbankaccount");
                int ct_supplierbankname = Excel.getIndex(c, "ct_supplierbankname");
                int ct_representative = Excel.getIndex(c, "ct_representative");
                int ct_resentativeposition = Excel.getIndex(c, "ct_resentativeposition");
                int ct_authority = Excel.getIndex(c, "ct_authority");
                int contractcode = Excel.getIndex(c, "contractcode");
                int contractauthority = Excel.getIndex(c, "contractauthority");
                int contractcontent = Excel.getIndex(c, "contractcontent");
                int contracteffectivedate = Excel.getIndex(c, "contracteffectivedate");
                int contractexpirydate = Excel.getIndex(c, "contractexpirydate");
                int itemid = Excel.getIndex(c, "itemid");
                int ctd_matrungthau = Excel.getIndex(c, "ctd_matrungthau");
                int ctd_itemname = Excel.getIndex(c, "ctd_itemname");
                int ctd_itemunit = Excel.getIndex(c, "ctd_itemunit");
                int ctd_itemprice = Excel.getIndex(c, "ctd_itemprice");
                int ctd_itemquantity = Excel.getIndex(c, "ctd_itemquantity");


                // The result column goes just past the last cell of the key row: keys in columns 0
                // to 27 give colmax 28.
                int colmax = c.Cells.Max(x => x.ColumnIndex) + 1;

                // Labels the result column in the key row itself, so it sits beside the other keys
                // in the saved file.
                c.CreateCell(colmax).SetCellValue("Kết quả thực hiện");

                // The prompt shows LastRowNum, the zero-based index of the last row; Cancel leaves
                // before any data row is checked.
                if (MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }

                // Collects one ExpandoObject per row that passes every check. A ConcurrentBag is
                // used because rows are added from several threads, and its order does not follow
                // the sheet.
                ConcurrentBag<dynamic> _cts = new ConcurrentBag<dynamic>();
                // Each row gets exactly one result message in the column at colmax. The checks run
                // in a fixed order and only the first one that fails is written, so a row with
                // several problems shows only the earliest. Rows run in parallel, so the result
                // cells are written under a lock on the workbook. A row never created (GetRow gives
                // null) is skipped and not counted.
                Parallel.For(5, sheet.LastRowNum + 1, (rowindex) =>
                {
                    var r = sheet.GetRow(rowindex);
                    if (r == null) return;
                    // Starts as a blank supplier and stays that way when the supplierid cell does
                    // not parse as a Guid, so that case also reaches the id check below.
                    var supplier = new tb_supplier();
                    
                    if (Guid.TryParse(Excel.getCellString(r,supplierid), out Guid csupplierid))
                    {
                        supplier = tb_supplier.getById(csupplierid);
                    }

                    // Supplier checks run in this order: id, code, name, address, tax code, phone,
                    // bank account, bank name, representative, position, power of attorney. Each
                    // trims the database value, reading null as empty, and compares it to the cell
                    // text with ordinary case-sensitive equality. A stored name " ABC " matches a
                    // cell "ABC" but not "abc".
                    if (supplier.supplierid == Guid.Empty)
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("ID nhà cung cấp không đúng");
                    }
                    else if ((supplier.suppliercode ?? "").Trim() != Excel.getCellString(r, ct_suppliercode))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Mã nhà cung cấp không khớp");
                    }
                    else if ((supplier.suppliername ?? "").Trim() != Excel.getCellString(r, ct_suppliername))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Tên nhà cung cấp không khớp");
                    }
                    else if ((supplier.supplieraddress ?? "").Trim() != Excel.getCellString(r, ct_supplieraddress))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Địa chỉ nhà cung cấp không khớp");
                    }
                    else if ((supplier.suppliertaxcode ?? "").Trim() != Excel.getCellString(r, ct_suppliertaxcode))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Mã số thuế nhà cung cấp không khớp");
                    }
                    else if ((supplier.supplierphonenumber ?? "").Trim() != Excel.getCellString(r, ct_supplierphonenumber))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Số điện thoại nhà cung cấp không khớp");
                    }
                    else if ((supplier.supplierbankaccount ?? "").Trim() != Excel.getCellString(r, ct_supplierbankaccount))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Số tài khoản nhà cung cấp không khớp");
                    }
                    else if ((string.IsNullOrEmpty(supplier.supplierbankname) ? "" : supplier.supplierbankname.Trim()) != Excel.getCellString(r, ct_supplierbankname))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Ngân hàng nhà cung cấp không khớp");
                    }
                    else if ((supplier.representative ?? "").Trim() != Excel.getCellString(r, ct_representative))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Người đại diện nhà cung cấp không khớp");
                    }
                    else if ((supplier.resentativeposition ?? "").Trim() != Excel.getCellString(r, ct_resentativeposition))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Chức vụ người đại diện nhà cung cấp không khớp");
                    }
                    else if ((string.IsNullOrEmpty(supplier.powerofattorney) ? "" : supplier.powerofattorney.Trim()) != Excel.getCellString(r, ct_authority))
                    {
                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Ủy quyền người đại diện nhà cung cấp không khớp");
                    }
                    else
                    {
                        // Item checks start only once every supplier field matches. The itemid
                        // cell must parse as a Guid and getItemWithPrice must return a record, and
                        // both failures share one message. Item name and unit are then compared
                        // like the supplier fields.
                        if (!Guid.TryParse(Excel.getCellString(r, itemid), out Guid it))
                        {
                            lock (hssfwb) r.CreateCell(colmax).SetCellValue("ID Item không đúng");
                        }
                        else
                        {
                            var itm = tb_item.getItemWithPrice(it);
                            if (itm == null)
                            {
                                lock (hssfwb) r.CreateCell(colmax).SetCellValue("ID Item không đúng");
                            }
                            else if ((itm.itemname ?? "").Trim() != Excel.getCellString(r, ctd_itemname))
                            {
                                lock (hssfwb) r.CreateCell(colmax).SetCellValue("Item Name không khớp");
                            }
                            else if ((itm.itemunit ?? "").Trim() != Excel.getCellString(r, ctd_itemunit))
                            {
                                lock (hssfwb) r.CreateCell(colmax).SetCellValue("Item Unit không khớp");
                            }
                            else
                            {
                                // Date cells are parsed by Date.tryConvertDatetime in the order
                                // decision date, effective date, expiry date; the parsed values,
                                // not the cell text, are what get stored for the row.
                                if (!Date.tryConvertDatetime(Excel.getCellString(r, ct_decisiondate), out DateTime ct_decisionda, "00:00"))
                                {
                                    lock (hssfwb) r.CreateCell(colmax).SetCellValue("Ngày quyết định không đúng định dạng");
                                }
                                else if (!Date.tryConvertDatetime(Excel.getCellString(r, contracteffectivedate), out DateTime contracteffectivedat, "00:00"))
                                {
                                    lock (hssfwb) r.CreateCell(colmax).SetCellValue("Ngày hiệu lực không đúng định dạng");
                                }
                                else if (!Date.tryConvertDatetime(Excel.getCellString(r, contractexpirydate), out DateTime contractexpiryda, "00:00"))
                                {
                                    lock (hssfwb) r.CreateCell(colmax).SetCellValue("Ngày hết hạn không đúng định dạng");
                                }
                                else
                                {
                                    // Price and quantity come from Excel.getCellNumber and must
                                    // each be above zero. A price of 0 or -5 stops the row here,
                                    // and the quantity is read only after the price passes.
                                    var ctd_itemprice2 = Excel.getCellNumber(r, ctd_itemprice);
                                    if (ctd_itemprice2 <= 0)
                                    {
                                        lock (hssfwb) r.CreateCell(colmax).SetCellValue("Giá hợp đồng cần > 0");
                                    }
                                    else
                                    {
                                        var ctd_itemquantity2 = Excel.getCellNumber(r, ctd_itemquantity);
                                        if (ctd_itemquantity2 <= 0)
                                        {
                                            lock (hssfwb) r.CreateCell(colmax).SetCellValue("Số lượng hợp đồng cần > 0");
                                        }
                                        else
                                        {
                                            // A row that reaches here becomes an ExpandoObject
                                            // keyed by tb_contract and tb_contractdata field
                                            // names, later mapped onto both models by
                                            // hotro.TransformMeToModel.
                                            dynamic ct = new System.Dynamic.ExpandoObject();
                                            // Imported rows are always main contracts of type 1
                                            // with detail type 1.
                                            ct.contracttypeid = 1;
                                            ct.ctd_typeid = 1;
                                            ct.contractauthority = Excel.getCellString(r, contractauthority);
                                            ct.contractcontent = Excel.getCellString(r, contractcontent);
                                            ct.contractcode = Excel.getCellString(r, contractcode);
                                            ct.contracteffectivedate = contracteffectivedat;
                                            ct.contractexpirydate = contractexpiryda;
                                            ct.ct_decision = Excel.getCellString(r, ct_decision);
                                            ct.ct_decisiondate = ct_decisionda;
                                            // Supplier snapshot fields are taken from the database
                                            // record, not from the cells; the checks above only
                                            // proved they match after trimming.
                                            ct.supplierid = supplier.supplierid;
                                            ct.ct_suppliercode = supplier.suppliercode;
                                            ct.ct_supplieraddress = supplier.supplieraddress;
                                            ct.ct_suppliername = supplier.suppliername;
                                            ct.ct_supplierbankaccount = supplier.supplierbankaccount;
                                            ct.ct_supplierbankname = supplier.supplierbankname;
                                            ct.ct_representative = supplier.representative;
                                            ct.ct_suppliertaxcode = supplier.suppliertaxcode;
                                            ct.ct_authority = supplier.powerofattorney;
                                            ct.ct_resentativeposition = supplier.resentativeposition;
                                            ct.ct_supplierphonenumber = supplier.supplierphonenumber;
                                            // Item id, name and unit also come from the item
                                            // record; only ctd_matrungthau is copied from its cell
                                            // without a check.
                                            ct.itemid = itm.itemid;
                                            ct.ctd_matrungthau = Excel.getCellString(r,ctd_matrungthau);
                                            ct.ctd_itemname = itm.itemname;
                                            ct.ctd_itemunit = itm.itemunit;
                                            ct.ctd_itemprice = (decimal)ctd_itemprice2;
                                            ct.ctd_itemquantity = ctd_itemquantity2;
                                            // No VAT is applied: rate and amount are 0, and the
                                            // after-tax price equals the price.
                                            ct.ctd_itemvatrate = 0;
                                            ct.ctd_itemvatmount = 0;
                                            ct.ctd_itempriceaftertax = (decimal)ctd_itemprice2;
                                            // The sub amount and the total are both price times
                                            // quantity, multiplied before the cast to decimal. A
                                            // price of 12500 and a quantity of 4 give 50000 for
                                            // each.
                                            ct.ctd_itemsubamount = (decimal)(ctd_itemprice2 * ctd_itemquantity2);
                                            ct.ctd_itemtotalamount = (decimal)(ctd_itemprice2 * ctd_itemquantity2);
                                            // The bag is added to and success is marked only on
                                            // this branch, so the bag's count equals the number of
                                            // passing rows.
                                            _cts.Add(ct);
                                            lock (hssfwb) r.CreateCell(colmax).SetCellValue("Thêm mới thành công");
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
                // Insert happens only when every data row passed its checks, so a single bad row
                // stops the whole file from being saved. Data rows run from index 5 to LastRowNum,
                // less the rows never created: with LastRowNum 14 and no such row that is rows 5 to
                // 14, ten rows, so ten objects must be in the bag.
                int rowcount = Enumerable.Range(5, sheet.LastRowNum - 4).Count(i => sheet.GetRow(i) != null);
                if (rowcount == _cts.Count())
                {
                    // Rows that share all these header values form one contract, and First
                    // supplies that contract's header. Three rows with the same supplier, code,
                    // dates, decision and content but different items make one contract with three
                    // detail rows. Anonymous-type keys compare member by member.
                    var query = _cts.GroupBy(
                        x => new
                        {
                            supplierid = x.supplierid,
                            contracteffectivedate = x.contracteffectivedate,
                            contractexpirydate = x.contractexpirydate,
                            contractcode = x.contractcode,
                            ct_suppliercode = x.ct_suppliercode,
                            ct_supplieraddress = x.ct_supplieraddress,
                            ct_suppliername = x.ct_suppliername,
                            ct_supplierbankaccount = x.ct_supplierbankaccount,
                            ct_supplierbankname = x.ct_supplierbankname,
                            ct_representative = x.ct_representative,
                            ct_suppliertaxcode = x.ct_suppliertaxcode,
                            ct_authority = x.ct_authority,
                            ct_resentativeposition = x.ct_resentativeposition,
                            ct_supplierphonenumber = x.ct_supplierphonenumber,
                            ct_decision = x.ct_decision,
                            ct_decisiondate = x.ct_decisiondate,
                            contractauthority = x.contractauthority,
                            contractcontent = x.contractcontent
                        }
                        ).Select(x => x.First());
                    foreach (var item in query)
                    {
                        tb_contract ct = hotro.TransformMeToModel<tb_contract>(item);
                        // Detail rows for this contract are found again by matching supplierid and
                        // the contract-level values; the supplier snapshot fields in the group key
                        // are all read from the record for supplierid. cts is deferred, so every
                        // enumeration, whether by the Sum calls or by insertContract, runs the
                        // mapping again.
                        var cts = _cts.Where(x => x.supplierid == ct.supplierid && x.contractcode == ct.contractcode && x.contracteffectivedate == ct.contracteffectivedate && x.contractexpirydate == ct.contractexpirydate && x.ct_decision == ct.ct_decision && x.ct_decisiondate == ct.ct_decisiondate && x.contractauthority == ct.contractauthority && x.contractcontent == ct.contractcontent).Select(x => hotro.TransformMeToModel<tb_contractdata>(x as IDictionary<string, object>));
                        // Header totals are sums over the detail rows. Items of 50000 and 30000
                        // give a subtotal and total of 80000, with a VAT amount of 0 because every
                        // row carries 0.
                        ct.contractsubtotal = cts.Sum(x => x.ctd_itemsubamount);
                        ct.contractvatamount = cts.Sum(x => x.ctd_itemvatmount);
                        ct.contracttotalamount = cts.Sum(x => x.ctd_itemtotalamount);
                        // The header and its detail rows go to tb_contract.insertContract
                        // together, in one call per contract group.
                        tb_contract.insertContract(ct, cts);
                    }
                }
                else
                {
                    // Reports passing rows over counted rows, for example 8/10; nothing is
                    // inserted on this path.
                    MessageBox.Show($"{_cts.Count()}/{rowcount} hồ sơ đúng");
                    // Nothing was inserted, so the rows that passed are marked as not added.
                    foreach (var row in Enumerable.Range(5, sheet.LastRowNum - 4).Select(i => sheet.GetRow(i)).Where(x => x != null && Excel.getCellString(x, colmax) == "Thêm mới thành công"))
                        row.GetCell(colmax).SetCellValue("Hợp lệ, chưa thêm do file có dòng lỗi");
                }

                
                // Whether or not rows were inserted, the workbook with the result column is
                // offered for saving under a suggested name, so the user can see each row's
                // outcome.
                Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
                d.Filter = "Excel file (*.xlsx)|*.xlsx";
                d.FileName = "Kết quả thực hiện";
                if (d.ShowDialog().Value)
                {
                    // FileMode.Create replaces a file of the same name, including the imported
                    // file itself if the user picks it.
                    FileStream fileStream = new FileStream(d.FileName, FileMode.Create, FileAccess.Write);
                    hssfwb.Write(fileStream, false);
                    fileStream.Close();
                    Process.Start(d.FileName);
                    MessageBox.Show("Đã hoàn thành");
                }

            }
        }, arg => true);
    }
}
