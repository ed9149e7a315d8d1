/*
 * Tests the catalog data calls against the shared database, plus Excel cell reading without a
 * database. Each database test tags its rows with a fresh Guid or random id so that lookups over
 * the whole table find only its own rows. Contract tests insert a base contract and then
 * appendices that point at its lines, and check the price and quantity in force on a date.
 * ExcelImportTests builds a workbook in memory, saves and reloads it, and then reads cells back
 * the way the importers do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using medicine.DataContext;
using medicine.Resources;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace medicine.Tests
{
    /// <summary>
    /// Catalog dialogs (CTItemTag, CTCustomer, CTUser), the item list and price window,
    /// contracts with appendices, and tenders, through the data-layer calls those jobs make.
    /// </summary>
    [Collection("db")]
    public class CatalogTests
    {
        public CatalogTests(DatabaseFixture db) { }

        [Fact]
        public void ItemList_JoinsSellTypeAndFiltersOnEnable()
        {
            // A random sell-type id from 1000 up, so it does not clash with existing rows.
            int selltype = new Random().Next(1000, int.MaxValue);
            string code = Guid.NewGuid().ToString();
            using (var cnn = dcCore.Connect())
            {
                cnn.Execute("INSERT INTO tb_itemselltype(itemselltypeid, itemselltypename) VALUES (@selltype, 'KÊ ĐƠN')", new { selltype });
                // Three items with itemenable true, false and NULL, so each filter value can be
                // checked against them.
                cnn.Execute("INSERT INTO tb_item(itemcode, itemname, itemunit, itemselltypeid, itemenable) VALUES (@on, 'Bật', 'Hộp', @selltype, true), (@off, 'Tắt', 'Hộp', @selltype, false), (@nul, 'Chưa đặt', 'Hộp', @selltype, NULL)",
                    new { on = code + "on", off = code + "off", nul = code + "nul", selltype });
                // Only the enabled item gets stock, which is what filter 2 relies on.
                cnn.Execute("INSERT INTO tb_storedetal(sd_itemid, sd_itemremainingquantity) SELECT itemid, 5 FROM tb_item WHERE itemcode = @on", new { on = code + "on" });
            }
            // Filter −1 returns all three, the NULL one included, and each carries the joined
            // sell-type name.
            var all = tb_item.getItems(-1).Where(x => x.itemcode.StartsWith(code)).ToList();
            Assert.Equal(3, all.Count);
            Assert.All(all, x => Assert.Equal("KÊ ĐƠN", x.itemselltypename));
            Assert.Equal(new[] { code + "on" }, tb_item.getItems(1).Where(x => x.itemcode.StartsWith(code)).Select(x => x.itemcode));
            // Filter 0 gives two of the three items.
            Assert.Equal(2, tb_item.getItems(0).Count(x => x.itemcode.StartsWith(code)));
            // 2: only items with stock left, once each.
            Assert.Equal(new[] { code + "on" }, tb_item.getItems(2).Where(x => x.itemcode.StartsWith(code)).Select(x => x.itemcode));
            // The contract and tender imports look items up by id, with or without a price row.
            var on = all.Single(x => x.itemcode == code + "on");
            Assert.Equal("Bật", tb_item.getItemWithPrice(on.itemid).itemname);
        }

        [Fact]
        public void ItemPriceWindow_SavesPricesAndTheCurrentOneIsNotFutureDated()
        {
            Guid itemid = Guid.NewGuid();
            // WindowEditItemPrice: a blank date leaves it to the database (now), a typed one is kept.
            Assert.True(tb_itemprice.insertItemPrice(new tb_itemprice { itemid = itemid, itemprice = 12000 }));
            Assert.True(tb_itemprice.insertItemPrice(new tb_itemprice { itemid = itemid, itemprice = 15000, itempricedate = DateTime.Today.AddDays(7) }));
            // The price dated a week ahead is not yet current, so 12000 is returned.
            Assert.Equal(12000, tb_itemprice.getPriceItem(itemid));
            // The price history comes back newest date first, the future one included.
            Assert.Equal(new decimal[] { 15000, 12000 }, tb_itemprice.getPricesItem(itemid).Select(x => x.itemprice));
        }

        [Fact]
        public void CatalogDialogs_InsertTagCustomerAndDoctorAndListThem()
        {
            string value = Guid.NewGuid().ToString();
            // insertTag returns the saved row with its generated id and date filled in.
            var tag = tb_itemtag.insertTag(new tb_itemtag { itemtagvalue = value, itemtagcolor = "#D3D3D3" });
            Assert.NotEqual(Guid.Empty, tag.itemtagid);
            Assert.NotEqual(default, tag.itemtagdate);
            Assert.Contains(tb_itemtag.getAllTags(), x => x.itemtagid == tag.itemtagid && x.itemtagvalue == value);

            var customer = tb_customer.insertCustomer(new tb_customer { customercode = value, customername = "Nguyễn Văn A", customerage = "45" });
            Assert.NotEqual(Guid.Empty, customer.customerid);
            Assert.Contains(tb_customer.getAll(), x => x.customerid == customer.customerid && x.customerage == "45");

            Guid groupid;
            using (var cnn = dcCore.Connect())
                groupid = cnn.QuerySingle<Guid>("INSERT INTO tb_group(groupname, groupcode) VALUES ('Khoa nội', @value) RETURNING groupid", new { value });
            var group = tb_group.GetGroups().Single(x => x.groupid == groupid);
            // CTUserVM: a doctor of type 4 in the chosen group.
            var doctor = tb_user.insertDocter(new tb_user { userisdocter = true, usertypeid = 4, usercode = value, username = "BS Lan", usergroupid = group.groupid, usergroup = group.groupname });
            Assert.NotEqual(Guid.Empty, doctor.userid);
            var doctors = tb_user.getDocters();
            Assert.Contains(doctors, x => x.userid == doctor.userid && x.usergroup == "Khoa nội");
            // The built-in admin account is not listed among the doctors.
            Assert.DoesNotContain(doctors, x => x.usercode == "admin");
        }

        /// <summary>
        /// A contract (type 1) as WindowContract saves it, then a price appendix (4), a quantity
        /// appendix (5) and a future price appendix, each line pointing at the base line it changes.
        /// </summary>
        [Fact]
        public void Contract_WithAppendices_GivesCurrentPriceAndSummedQuantity()
        {
            DateTime today = DateTime.Today;
            string code = Guid.NewGuid().ToString();
            Guid itemA = Guid.NewGuid(), itemB = Guid.NewGuid();
            using (var cnn = dcCore.Connect())
                cnn.Execute("INSERT INTO tb_supplier(suppliercode, suppliername, representative) VALUES (@code, 'Công ty Dược', 'Ông C')", new { code });
            var supplier = tb_supplier.getall().Single(x => x.suppliercode == code);

            var contract = new tb_contract
            {
                contracttypeid = 1, contractcode = code, ct_decision = "QĐ-1", ct_decisiondate = today.AddDays(-20),
                contracteffectivedate = today.AddDays(-10), contractexpirydate = today.AddDays(300),
                supplierid = supplier.supplierid, ct_suppliercode = supplier.suppliercode, ct_suppliername = supplier.suppliername, ct_representative = supplier.representative
            };
            var lines = new List<tb_contractdata>
            {
                new tb_contractdata { ctd_typeid = 1, ctd_no = 1, itemid = itemA, ctd_itemname = "A", ctd_itemunit = "Hộp", ctd_itemvatrate = 5, ctd_itemquantity = 100, ctd_itemprice = 10000 },
                new tb_contractdata { ctd_typeid = 1, ctd_no = 2, itemid = itemB, ctd_itemname = "B", ctd_itemunit = "Lọ", ctd_itemquantity = 50, ctd_itemprice = 20000 },
            };
            // The line total includes VAT: 100 × 10000 × 1.05 = 1050000.
            Assert.Equal(1050000m, lines[0].ctd_itemtotalamount);
            tb_contract.insertContract(contract, lines);

            // getContracts finds the contract in force today for this supplier.
            var saved = tb_contract.getContracts(today, supplier.supplierid).Single();
            Assert.Equal(code, saved.contractcode);
            var baseLines = tb_contract.getContractdatas(saved.contractid).ToList();
            Assert.Equal(new[] { "A", "B" }, baseLines.Select(x => x.ctd_itemname));
            Guid lineA = baseLines[0].contractdataid;

            // Builds an appendix header that points at the saved contract and shares its supplier,
            // decision and expiry date.
            tb_contract Appendix(int type, DateTime effective) => new tb_contract
            {
                contracttypeid = type, contract_masterid = saved.contractid, contractcode = code + "-PL" + type, supplierid = saved.supplierid,
                ct_decision = saved.ct_decision, contracteffectivedate = effective, contractexpirydate = saved.contractexpirydate
            };
            // A price appendix already in force, raising line A from 10000 to 12000.
            tb_contract.insertContract(Appendix(4, today.AddDays(-5)), new[]
            {
                new tb_contractdata { ctd_typeid = 4, itemid = itemA, ctd_masterid = lineA, ctd_itemoldprice = 10000, ctd_itemquantity = 100, ctd_itemprice = 12000 }
            });
            // A quantity appendix already in force, adding 20 to line A.
            tb_contract.insertContract(Appendix(5, today.AddDays(-3)), new[]
            {
                new tb_contractdata { ctd_typeid = 5, itemid = itemA, ctd_masterid = lineA, ctd_itemprice = 10000, ctd_itemquantity = 20 }
            });
            // A price appendix effective ten days from now. It must not affect the current price.
            tb_contract.insertContract(Appendix(4, today.AddDays(10)), new[]
            {
                new tb_contractdata { ctd_typeid = 4, itemid = itemA, ctd_masterid = lineA, ctd_itemoldprice = 12000, ctd_itemquantity = 100, ctd_itemprice = 99000 }
            });

            // As of today, line A has price 12000 and quantity 100 + 20 = 120, while line B is
            // unchanged.
            var current = tb_contract.getContractdataWithMaster(saved.contractid, today).OrderBy(x => x.ctd_no).ToList();
            Assert.Equal(2, current.Count);
            Assert.Equal((12000m, 120.0), (current[0].ctd_itemprice, current[0].ctd_itemquantity));
            Assert.Equal((20000m, 50.0), (current[1].ctd_itemprice, current[1].ctd_itemquantity));
            // WindowContractVM (type 5) reads what earlier quantity appendices added per base line.
            var added = tb_contract.getContractdatathemsoluongs(saved.contractid).Single();
            Assert.Equal((lineA, 20.0), (added.ctd_masterid, added.ctd_itemquantity));
            // The appendices share the supplier but are still not listed as contracts in force.
            Assert.Single(tb_contract.getContracts(today, supplier.supplierid));
        }

        [Fact]
        public void GeneralAppendix_InsertsItsHeaderUnderTheContract()
        {
            // A random master id; the header is inserted without any parent row being checked.
            Guid master = Guid.NewGuid();
            string code = Guid.NewGuid().ToString();
            // WindowContractAppendixVM: the parent's expiry, a new effective and decision date.
            tb_contract.insertContractAppendix(new tb_contract
            {
                contracttypeid = 2, contract_masterid = master, contractcode = code, ct_decision = "QĐ-2",
                ct_decisiondate = DateTime.Today, contracteffectivedate = DateTime.Today, contractexpirydate = DateTime.Today.AddDays(30)
            });
            var appendix = tb_contract.getAllContract().Single(x => x.contractcode == code);
            Assert.Equal((2, master), (appendix.contracttypeid, appendix.contract_masterid));
            // A general appendix (type 2) has a header only and no data lines.
            Assert.Empty(tb_contract.getContractdatas(appendix.contractid));
        }

        [Fact]
        public void Tender_IsFoundOnlyWhileInForceNewestFirst()
        {
            // tb_tender.insertTender names Application (its multi-connection branch), so the rows
            // go in by its own column list here; the purchase invoice reads them with getTender.
            Guid itemid = Guid.NewGuid();
            DateTime from = DateTime.Today.AddDays(-1), to = DateTime.Today.AddDays(30);
            using (var cnn = dcCore.Connect())
                foreach (var (contract, price) in new[] { ("HĐ-1", 9000m), ("HĐ-2", 9500m) })
                    cnn.Execute("INSERT INTO tb_tender(tendercontract, tendercontracteffectivedate, tendercontractexpirydate, itemid, tenderprice) VALUES (@contract, @from, @to, @itemid, @price)",
                        new { contract, from, to, itemid, price });
            // Both tenders cover today, and getTender returns the one with contract HĐ-2.
            var found = tb_tender.getTender(DateTime.Today, itemid);
            Assert.Equal(("HĐ-2", 9500m), (found.tendercontract, found.tenderprice));
            // On the expiry date no tender is found. The result is an empty object with Guid.Empty
            // and price 0, not null.
            var none = tb_tender.getTender(to, itemid);
            Assert.Equal((Guid.Empty, 0m), (none.tenderid, none.tenderprice));
        }
    }

    /// <summary>
    /// The importers' reading of a data row (row 5, as the exports write it) after a save and
    /// reload as a file.
    /// </summary>
    public class ExcelImportTests
    {
        /// <summary>
        /// Writes the values into zero-based row 5, which is spreadsheet row 6, hence the D6
        /// reference. It appends a formula that doubles the fourth value and evaluates it so the
        /// result is cached. The workbook is then saved to bytes and reopened, so the cells are
        /// read as they would be from a file.
        /// </summary>
        static ISheet ExportedSheet(params object[] values)
        {
            var wb = new XSSFWorkbook();
            var sheet = wb.CreateSheet();
            var row = sheet.CreateRow(5);
            for (int i = 0; i < values.Length; i++) Excel.setCellValue(row.CreateCell(i), values[i]);
            // The formula lands in the column right after the last value; with four values that is
            // index 4.
            row.CreateCell(values.Length).SetCellFormula("D6*2");
            // Without evaluation the saved file would hold no cached result for the formula to be
            // read from.
            XSSFFormulaEvaluator.EvaluateAllFormulaCells(wb);
            var ms = new MemoryStream();
            wb.Write(ms, false);
            return new XSSFWorkbook(new MemoryStream(ms.ToArray())).GetSheetAt(0);
        }

        [Fact]
        public void GetCellNumber_ReadsNumericFormulaAndNumberText()
        {
            // Index 3 holds the number 25, so the formula in index 4 evaluates to 50.
            var sheet = ExportedSheet(1, "x", "25", 25);
            IRow row = sheet.GetRow(5);
            Assert.Equal(CellType.Formula, row.GetCell(4).CellType);
            // A formula cell is read through its cached numeric result.
            Assert.Equal(50, Excel.getCellNumber(row, 4));
            // Text holding a number is parsed: "25" gives 25.
            Assert.Equal(25, Excel.getCellNumber(row, 2));
            // Text that is not a number gives 0.
            Assert.Equal(0, Excel.getCellNumber(row, 1));
        }
    }
}
