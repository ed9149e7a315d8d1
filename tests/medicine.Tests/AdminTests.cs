/*
 * Tests the data classes against a shared database: report templates and their details, stock
 * counts, warehouse stock, transfers between warehouses, and unlocking a lot. Each test writes its
 * own rows straight into the tables with Dapper over dcCore.Connect, then calls the data class
 * methods and checks what they return or store. Fresh Guids, random report types and far-off dates
 * keep one test's rows apart from rows already in the database. The report list test changes the
 * static Account.accountid and puts the saved value back in a finally block, so the state it
 * changes does not outlast the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dapper;
using medicine.DataContext;
using medicine.Resources;
using Xunit;

namespace medicine.Tests
{
    /// <summary>Report templates: the list in UCAdminReport, WindowSetupReport's save, the export's loads.</summary>
    [Collection("db")]
    public class AdminReportTests
    {
        /// <summary>
        /// The fixture parameter only ties the class to the "db" collection; the body uses nothing
        /// from it.
        /// </summary>
        public AdminReportTests(DatabaseFixture db) { }

        /// <summary>
        /// Writes a tb_report row directly and returns the id that RETURNING hands back; users goes
        /// into reportuseruse, where the list test uses null for a report open to everyone.
        /// </summary>
        private static Guid AddReport(string name, int type, bool enable, Guid[] users)
        {
            using (var cnn = dcCore.Connect())
                return cnn.QuerySingle<Guid>("INSERT INTO tb_report(reportname, reporttype, reportenable, reportuseruse) VALUES (@name, @type, @enable, @users) RETURNING reportid",
                    new { name, type, enable, users });
        }

        [Fact]
        public void ReportList_ShowsEnabledReportsOpenToTheUser_AndEverythingToTheSuperAdmin()
        {
            // A fresh user id, so of the reports below only "mine" names this user.
            Guid user = Guid.NewGuid();
            Guid open = AddReport("open", 5, true, null);
            Guid mine = AddReport("mine", 5, true, new[] { Guid.NewGuid(), user });
            Guid others = AddReport("others", 5, true, new[] { Guid.NewGuid() });
            Guid disabled = AddReport("disabled", 5, false, null);
            Guid hidden = AddReport("hidden", 2, true, null);
            // Account.accountid is static, so the value is kept here and restored in finally even
            // when an assertion fails.
            Guid saved = Account.accountid;
            try
            {
                Account.accountid = user;
                // Of the five reports, the user should see only open and mine: others lists
                // another user, disabled has reportenable false, and hidden is type 2 rather than
                // 5.
                var ids = tb_report.getReportShowName(user).Select(r => r.reportid).ToList();
                Assert.Contains(open, ids);
                Assert.Contains(mine, ids);
                Assert.DoesNotContain(others, ids);
                Assert.DoesNotContain(disabled, ids);
                Assert.DoesNotContain(hidden, ids);

                // As the super admin account read from the config, the user lists and the enable
                // flag no longer filter.
                Account.accountid = Config.getConfigUUID(ConfigItem.SupperAdminAccount);
                var all = tb_report.getReportShowName(Account.accountid).Select(r => r.reportid).ToList();
                // Superset rather than Equal, because the list also holds reports that other tests
                // and the shipped data put in.
                Assert.Superset(new[] { open, mine, others, disabled, hidden }.ToHashSet(), all.ToHashSet());
                // Newest first (version-7 ids).
                Assert.True(all.IndexOf(hidden) < all.IndexOf(open));
            }
            finally
            {
                Account.accountid = saved;
            }
        }

        [Fact]
        public void SetupReport_InsertsWithDefaultsThenUpdates_AndExportLoadsTemplateAndDetails()
        {
            // A random type between 100000 and 1099999, so getReportByTypeID finds this test's
            // report and not another one.
            int type = 100000 + new Random().Next(1000000);
            string name = Guid.NewGuid().ToString();
            // reportenable and reportdate are left unset so the test can check the defaults that
            // insertUpdateData fills in.
            var report = new tb_report { reportname = name, reporttype = type, reportvalue = new byte[] { 1, 2, 3 }, reportfilename = "mau.xlsx", reportsql = "SELECT 1" };
            Assert.True(tb_report.insertUpdateData(report));

            tb_report stored = tb_report.getReportByTypeID(type);
            Assert.Equal(name, stored.reportname);
            Assert.True(stored.reportenable);
            Assert.NotEqual(default(DateTime), stored.reportdate);

            // The second insertUpdateData call on the stored row, which now carries its id, must
            // update the row; reportvalue is not touched and must come back as 1, 2, 3.
            stored.reportname = "sửa";
            stored.reportenable = false;
            stored.reportuseruse = new[] { Guid.NewGuid() };
            Assert.True(tb_report.insertUpdateData(stored));
            tb_report again = tb_report.getReportById(stored.reportid);
            Assert.Equal("sửa", again.reportname);
            Assert.False(again.reportenable);
            Assert.Equal(stored.reportuseruse, again.reportuseruse);
            Assert.Equal(new byte[] { 1, 2, 3 }, again.reportvalue);

            // One type-1 detail (a plain replace) and one type-3 detail (a table) for this report;
            // selecting by an unknown id must give nothing.
            using (var cnn = dcCore.Connect())
                cnn.Execute("INSERT INTO tb_reportdetal(reportid, reportdetaltype, textfind, textreplace) VALUES (@id, 1, '[$ten]', 'ten'), (@id, 3, '[$bang]', null)", new { id = stored.reportid });
            var details = tb_reportdetal.select(stored.reportid).ToList();
            Assert.Equal(new[] { 1, 3 }, details.Select(d => d.reportdetaltype).OrderBy(t => t));
            Assert.Empty(tb_reportdetal.select(Guid.NewGuid()));
        }

        /// <summary>
        /// "In hợp đồng" / "In phụ lục" (UCAdminContractVM): the shipped type-16 templates, run as
        /// WindowBaoCaoChiTietVM runs them, on a contract with two lines and a general appendix.
        /// </summary>
        [Theory]
        [InlineData("019dcc9d-4c68-7439-a17d-e4020087853f", false)]
        [InlineData("019dcf68-3710-7853-8c4c-f979b0fe6fc7", true)]
        public void ContractTemplates_FillEveryPlaceholderAndTheLinesTable(string reportid, bool appendix)
        {
            // A Guid contract code, so the contract can be found again by its code alone.
            string code = Guid.NewGuid().ToString();
            // The totals agree with the lines: 100 × 10000 + 50 × 30000 = 2500000, plus 125000 VAT
            // gives 2625000.
            var dates = new tb_contract { contracttypeid = 1, contractcode = code, ct_decision = "QĐ-1", ct_decisiondate = new DateTime(2026, 3, 2),
                contracteffectivedate = DateTime.Today, contractexpirydate = DateTime.Today.AddDays(30), ct_suppliername = "Công ty Dược", ct_representative = "Ông C", ct_resentativeposition = "Giám đốc",
                contractsubtotal = 2500000, contractvatamount = 125000, contracttotalamount = 2625000 };
            tb_contract.insertContract(dates, new[]
            {
                new tb_contractdata { ctd_typeid = 1, ctd_itemname = "A", ctd_itemunit = "Hộp", ctd_itemquantity = 100, ctd_itemprice = 10000 },
                new tb_contractdata { ctd_typeid = 1, ctd_itemname = "B", ctd_itemunit = "Lọ", ctd_itemquantity = 50, ctd_itemprice = 30000 },
            });
            // insertContract returns no id that the test uses, so the contract is looked up by its
            // unique code.
            var contract = tb_contract.getAllContract().Single(x => x.contractcode == code);
            // The same object is reused as the appendix: type 2, its master id pointing at the
            // contract, and the code with "-PL" added.
            dates.contract_masterid = contract.contractid;
            dates.contracttypeid = 2;
            dates.contractcode = code + "-PL";
            tb_contract.insertContractAppendix(dates);

            // The id comes from InlineData, so the shipped report must already be in the database;
            // a type other than 16 fails the test at once.
            var report = tb_report.getReportById(Guid.Parse(reportid));
            Assert.Equal(16, report.reporttype);
            // The .docx is a zip, and its body lives in word/document.xml; each placeholder must
            // appear in that raw XML as one unbroken string.
            string template;
            using (var zip = new ZipArchive(new MemoryStream(report.reportvalue)))
            using (var reader = new StreamReader(zip.GetEntry("word/document.xml").Open()))
                template = reader.ReadToEnd();
            var details = tb_reportdetal.select(report.reportid).ToList();
            // The report's SQL runs with the contract object as its parameters, and the single row
            // is read as a column-name dictionary.
            var row = (IDictionary<string, object>)dcCore.connectDB.Query(report.reportsql, contract).Single();
            // ct_decisiondate of 2 March 2026 comes back day first as "02/03/2026".
            Assert.Equal((code, "02/03/2026"), (row["sohopdong"], row["ngayky"]));
            // The appendix header carries no totals of its own (insertContractAppendix).
            if (appendix) Assert.Equal((code + "-PL", null), (row["sophuluc"], row["bangchu_tongtien"]));
            else Assert.Equal(2625000m, row["bangchu_tongtien"]);
            foreach (var detal in details)
                Assert.Contains(detal.textfind, template);
            // The type-1 replaces take their columns off the row before the lines table is run.
            foreach (var detal in details.Where(x => x.reportdetaltype == 1))
                Assert.True(row.Remove(detal.textreplace), detal.textreplace);
            // The one type-3 detail's SQL runs with what is left of the row as its parameters.
            var lines = dcCore.connectDB.Query(details.Single(x => x.reportdetaltype == 3).reportdetasql, row)
                .Select(x => (IDictionary<string, object>)x).ToList();
            // The appendix has no lines of its own, so it lists the contract's.
            Assert.Equal(new object[] { "A", "B" }, lines.Select(x => x["Tên hàng"]));
            // Line B is second: STT 2 comes back as a long and the unit price 30000 as a decimal.
            Assert.Equal((2L, 30000m), (lines[1]["STT"], lines[1]["Đơn giá"]));
        }
    }

    /// <summary>Stock counts: WindowKiemKe starts one, WindowKiemKeData fills it in and saves it.</summary>
    [Collection("db")]
    public class StockCountTests
    {
        public StockCountTests(DatabaseFixture db) { }

        /// <summary>
        /// A lot with zero quantity in a warehouse of its own, so only the bills below move its
        /// stock.
        /// </summary>
        private static Guid Lot(Guid item)
        {
            using (var cnn = dcCore.Connect())
                return cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemquantity, sd_itemremainingquantity) VALUES (@w, @item, 0, 0) RETURNING storedetalid",
                    new { w = Guid.NewGuid(), item });
        }

        /// <summary>
        /// One bill of the given type and date with a single detail line for the lot, written in
        /// one statement through a CTE.
        /// </summary>
        private static void Bill(int type, DateTime date, Guid lot, Guid item, double quantity)
        {
            using (var cnn = dcCore.Connect())
                cnn.Execute("WITH b AS (INSERT INTO tb_bill(billtypeid, billdate) VALUES (@type, @date) RETURNING billid) INSERT INTO tb_billdetal(billid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity) SELECT billid, @lot, @item, @quantity FROM b",
                    new { type, date, lot, item, quantity });
        }

        [Fact]
        public void NewCount_StartsFromTheLastCompletedCountPlusLaterBills()
        {
            // A date of its own, far in the past, so other counts and bills do not fall in between.
            DateTime t0 = new DateTime(1000, 1, 1).AddDays(new Random().Next(300000) * 10);
            Guid user = Guid.NewGuid(), item = Guid.NewGuid();
            Guid a, b;
            using (var cnn = dcCore.Connect())
            {
                cnn.Execute("INSERT INTO tb_user(userid, usercode, username) VALUES (@user, 'kk', 'Thủ kho')", new { user });
                cnn.Execute("INSERT INTO tb_item(itemid, itemcode, itemname, itemunit) VALUES (@item, 'KK1', 'Thuốc kiểm kê', 'Hộp')", new { item });
                a = Lot(item);
                b = Lot(item);
                // A completed count (status 3) at t0 that found 10 of the item in lot a.
                cnn.Execute("WITH k AS (INSERT INTO tb_bill_kiemke(dm_billstatusid, userid, bill_kiemkeusedate) VALUES (3, @user, @t0) RETURNING bill_kiemkeid) INSERT INTO tb_billdetal_kiemke(bill_kiemkeid, storedetalid, itemid, soluong_thucte) SELECT bill_kiemkeid, @a, @item, 10 FROM k",
                    new { user, t0, a, item });
            }
            Bill(3, t0.AddDays(-1), a, item, 100);  // before the completed count: already in its 10
            Bill(3, t0.AddDays(1), a, item, 5);     // purchase
            Bill(1, t0.AddDays(2), a, item, 3);     // sale
            Bill(7, t0.AddDays(3), a, item, 2);     // transfer out of a ...
            Bill(8, t0.AddDays(3), b, item, 2);     // ... into b
            Bill(1, t0.AddDays(9), a, item, 50);    // after the new count's date

            // As WindowKiemKeViewModel.CommandAddKiemKe does it.
            var kiemke = new tb_bill_kiemke { userid = user, dm_billstatusid = 1, bill_kiemkeusedate = t0.AddDays(5) };
            // insertKiemke returns the stored count, whose id the later calls need.
            kiemke.bill_kiemkeid = tb_bill_kiemke.insertKiemke(kiemke).bill_kiemkeid;
            Assert.NotEqual(Guid.Empty, kiemke.bill_kiemkeid);

            var lines = tb_billdetal_kiemke.selectbilldetal(kiemke).ToDictionary(l => l.storedetalid);
            // 10 from the completed count, +5 purchase, −3 sale, −2 transfer out = 10; the
            // day-before bill is already inside the count's 10, and the bill on day 9 falls after
            // t0 + 5.
            Assert.Equal(10.0 + 5 - 3 - 2, lines[a].soluong_tonkho);
            // Lot b has no counted base, so it holds just the 2 that the type-8 transfer brought
            // in.
            Assert.Equal(2.0, lines[b].soluong_tonkho);
            Assert.Equal("Thuốc kiểm kê", lines[a].itemname);

            // Before the completed count there is no base: the bills are summed from zero.
            var first = tb_bill_kiemke.insertKiemke(new tb_bill_kiemke { userid = user, dm_billstatusid = 1, bill_kiemkeusedate = t0.AddHours(-1) });
            // Dated an hour before t0, the count sees only the bill on t0 − 1, the purchase of
            // 100.
            Assert.Equal(100.0, tb_billdetal_kiemke.selectbilldetal(first).Single(l => l.storedetalid == a).soluong_tonkho);

            var listed = tb_bill_kiemke.selectkiemke(1).Where(k => k.userid == user).ToList();
            Assert.Equal(new[] { kiemke.bill_kiemkeid, first.bill_kiemkeid }, listed.Where(k => k.dm_billstatusid == 1).Select(k => k.bill_kiemkeid));
            Assert.All(listed, k => Assert.Equal("Thủ kho", k.username));
            // Paged: a limit of 1, and an offset of 1 without a limit.
            int all = tb_bill_kiemke.selectkiemke(1).Count();
            // A limit of 1 gives one row, and skipping one with no limit gives every row but one.
            Assert.Equal((1, all - 1), (tb_bill_kiemke.selectkiemke(1, 0, 1).Count(), tb_bill_kiemke.selectkiemke(1, 1).Count()));
        }

        [Fact]
        public void CountedQuantity_IsTakenFromTheTypedTextAndSaved()
        {
            Guid user = Guid.NewGuid(), item = Guid.NewGuid();
            var kiemke = new tb_bill_kiemke();
            using (var cnn = dcCore.Connect())
            {
                cnn.Execute("INSERT INTO tb_item(itemid, itemcode, itemname) VALUES (@item, 'KK2', 'Thuốc đếm')", new { item });
                Guid lot = Lot(item);
                kiemke.bill_kiemkeid = cnn.QuerySingle<Guid>("WITH k AS (INSERT INTO tb_bill_kiemke(dm_billstatusid, userid) VALUES (1, @user) RETURNING bill_kiemkeid) INSERT INTO tb_billdetal_kiemke(bill_kiemkeid, storedetalid, itemid, soluong_tonkho) SELECT bill_kiemkeid, @lot, @item, 8 FROM k RETURNING bill_kiemkeid",
                    new { user, lot, item });
            }
            // As WindowKiemKeDataVM does it: the grid edits soluong_thuctetext, CommandExecute saves each line.
            var line = tb_billdetal_kiemke.selectbilldetal(kiemke).Single();
            // Negative text is refused: the text goes back to empty and the quantity to 0.
            line.soluong_thuctetext = "-2";
            Assert.Equal("", line.soluong_thuctetext);
            Assert.Equal(0.0, line.soluong_thucte);
            line.soluong_thuctetext = "7";
            // After "7" is typed, updateSoluong writes the counted quantity; the stock figure of 8
            // written above must not change.
            tb_billdetal_kiemke.updateSoluong(line);

            var saved = tb_billdetal_kiemke.selectbilldetal(kiemke).Single();
            Assert.Equal(7.0, saved.soluong_thucte);
            Assert.Equal(8.0, saved.soluong_tonkho);
        }
    }

    /// <summary>Stock by warehouse in UCAdminNhap and WindowChuyenKho, and unlocking a lot.</summary>
    [Collection("db")]
    public class StockTests
    {
        public StockTests(DatabaseFixture db) { }

        [Fact]
        public void WarehouseStock_ListsLotsNetOfTheirChildrenWithExpiryType()
        {
            Guid w = Guid.NewGuid(), item = Guid.NewGuid();
            Guid soon, mid, late, none;
            using (var cnn = dcCore.Connect())
            {
                cnn.Execute("INSERT INTO tb_item(itemid, itemcode, itemname) VALUES (@item, 'KHO1', 'Thuốc trong kho')", new { item });
                // Each lot has 10 received and 6 remaining, and expires the given number of days
                // from the database's now().
                const string lot = "INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity) VALUES (@w, @item, now() + @days * interval '1 day', 10, 6) RETURNING storedetalid";
                soon = cnn.QuerySingle<Guid>(lot, new { w, item, days = 20 });
                mid = cnn.QuerySingle<Guid>(lot, new { w, item, days = 60 });
                late = cnn.QuerySingle<Guid>(lot, new { w, item, days = 200 });
                none = cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemquantity, sd_itemremainingquantity) VALUES (@w, @item, 3, 0) RETURNING storedetalid", new { w, item });
                // A transfer child of the first lot (WindowChuyenKho), in the same warehouse column.
                cnn.Execute("INSERT INTO tb_storedetal(storedetaltypeid, warehouseid, storedetal_masterid, sd_itemquantity) VALUES (3, @w, @soon, 4)", new { w, soon });
            }

            var lots = tb_storedetal.getStoresWithExpiry(w).ToList();
            Assert.Equal(new[] { soon, mid, late, none }, lots.Select(l => l.storedetalid));
            // Lots expiring in 20 and 60 days get types 2 and 1, the one in 200 days gets 0, and
            // the lot with no expiry date gets 2.
            Assert.Equal(new[] { 2, 1, 0, 2 }, lots.Select(l => l.sd_itemexpirytype));
            // The first lot's 10 less its transfer child's 4 gives 6, and the child row is not
            // listed by itself.
            Assert.Equal(6.0, lots[0].sd_itemquantity);
            Assert.Equal(10.0, lots[1].sd_itemquantity);
            Assert.All(lots, l => Assert.Equal("Thuốc trong kho", l.itemname));

            var export = tb_storedetal.getStores(w).ToList();
            // getStores returns the same lots as getStoresWithExpiry, compared here with their
            // order ignored.
            Assert.Equal(lots.Select(l => l.storedetalid).OrderBy(id => id), export.Select(l => l.storedetalid).OrderBy(id => id));
            Assert.Equal("KHO1", export[0].itemcode);
        }

        [Fact]
        public void Transfer_MovesTwoLotsIntoTheOtherWarehouseWithTheirOwner()
        {
            Guid from = Guid.NewGuid(), to = Guid.NewGuid(), item = Guid.NewGuid();
            using (var cnn = dcCore.Connect())
            {
                cnn.Execute("INSERT INTO tb_item(itemid, itemcode, itemname, itemunit) VALUES (@item, 'CK1', 'Thuốc chuyển', 'Hộp')", new { item });
                cnn.Execute("INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity, sd_itempricevat) VALUES (@from, @item, '2030-01-01', 40, 40, 1200), (@from, @item, '2030-01-01', 10, 10, 1500)", new { from, item });
            }
            // WindowChuyenKhoVm: the source's lots, the typed quantities, then the lots above zero.
            var lots = tb_storedetal.getStores(from).OrderByDescending(l => l.sd_itemquantity).ToList();
            lots[0].slChuyen = 15;
            lots[1].slChuyen = 10;
            Assert.True(tb_bill.insertChuyenKho(lots.Where(x => x.slChuyen > 0), from, to));

            var ids = lots.Select(l => l.storedetalid).ToList();
            var left = tb_storedetal.getStores(from).ToDictionary(l => l.storedetalid);
            // 40 − 15 leaves 25 received and 25 remaining; the lot of 10 is moved whole and drops
            // to 0.
            Assert.Equal(new[] { (25.0, 25.0), (0, 0) }, ids.Select(id => (left[id].sd_itemquantity, left[id].sd_itemremainingquantity)));
            var moved = tb_storedetal.getStores(to).OrderByDescending(l => l.sd_itemquantity).ToList();
            // Each new lot in the target warehouse points back at its source lot as both master
            // and owner.
            Assert.Equal(ids, moved.Select(l => l.storedetal_masterid));
            Assert.Equal(ids, moved.Select(l => l.storedetal_ownerid));
            Assert.Equal(new[] { 15.0, 10 }, moved.Select(l => l.sd_itemremainingquantity));
            using (var cnn = dcCore.Connect())
            {
                // The type-7 bill lists the source lots, the type-8 bill the new ones, at the VAT price.
                string lines = "SELECT billdetalstoredetalid, billdetalitemquantity, billdetalitemprice::numeric, billdetalitemname FROM tb_bill JOIN tb_billdetal USING (billid) WHERE billtypeid = @type AND warehouseid = @wh ORDER BY billdetalitemquantity DESC";
                Assert.Equal(new[] { (ids[0], 15.0, 1200m, "Thuốc chuyển"), (ids[1], 10.0, 1500m, "Thuốc chuyển") },
                    cnn.Query<(Guid, double, decimal, string)>(lines, new { type = 7, wh = from }));
                Assert.Equal(moved.Select(l => l.storedetalid), cnn.Query<(Guid id, double, decimal, string)>(lines, new { type = 8, wh = to }).Select(x => x.id));
            }
        }

        [Fact]
        public void UnlockingALot_ReturnsTheLockedQuantityToStock()
        {
            Guid lot;
            using (var cnn = dcCore.Connect())
                lot = cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemquantity, sd_itemremainingquantity, sd_itemlockquantity) VALUES (@w, @i, 20, 3, 12) RETURNING storedetalid",
                    new { w = Guid.NewGuid(), i = Guid.NewGuid() });

            // Remaining 3 plus locked 12; a return of 1 means one lot was updated.
            Assert.Equal(1, tb_storedetal.unlockItemQuantity(new tb_storedetal { storedetalid = lot }));
            using (var cnn = dcCore.Connect())
            {
                var row = cnn.QuerySingle("SELECT sd_itemremainingquantity r, sd_itemlockquantity l FROM tb_storedetal WHERE storedetalid = @lot", new { lot });
                // 3 + 12 = 15 remaining, with nothing left locked.
                Assert.Equal(15.0, (double)row.r);
                Assert.Equal(0.0, (double)row.l);
            }
            // An id that matches no lot updates nothing and returns 0.
            Assert.Equal(0, tb_storedetal.unlockItemQuantity(new tb_storedetal { storedetalid = Guid.NewGuid() }));
        }
    }
}
