/*
 * Tests sync between three databases: the main one through dcCore, the sales one through
 * dcbanhang, and the report one through dcBaoCao. The constructor points the last two at their own
 * databases on the same server and sets applicationType 1, and Dispose sets it back to 0. Tests
 * seed bills and batches with AddBill or raw SQL, run one tb_dongbo or tb_bill sync method, and
 * read back the affected database. The runs depend on syncid and on rows in the main database, so
 * one test clears syncid first.
 */
using System;
using System.Linq;
using Dapper;
using medicine.DataContext;
using medicine.Resources;
using Npgsql;
using Xunit;

namespace medicine.Tests
{
    /// <summary>
    /// The sync screen (UCAdminDongBoVM) between the main, sales (dcbanhang) and report (dcBaoCao)
    /// databases, as licence type 1 sets them up in MainWindow.
    /// </summary>
    [Collection("db")]
    public class SyncTests : IDisposable
    {
        public SyncTests(DatabaseFixture db)
        {
            // The instances are not kept; later calls go through the static dcbanhang.Connect and
            // dcBaoCao.Connect.
            new dcbanhang(Other("medicine_banhang"));
            new dcBaoCao(Other("medicine_baocao"));
            Account.applicationType = 1;
        }

        public void Dispose() => Account.applicationType = 0;

        /// <summary>
        /// Keeps the host and credentials of the main connection string, switches only the
        /// database, and turns pooling off.
        /// </summary>
        static string Other(string database) =>
            new NpgsqlConnectionStringBuilder(DatabaseFixture.ConnectString) { Database = database, Pooling = false }.ConnectionString;

        /// <summary>A bill with one line per (price, quantity, contract) in the given database.</summary>
        static Guid[] AddBill(NpgsqlConnection cnn, int billtypeid, Guid itemid, params (decimal price, double qty, Guid contract, Guid store)[] lines)
        {
            // The bill total is the sum of price × quantity over the lines. The returned array
            // holds the bill id first and then the line ids in argument order.
            var billid = cnn.QuerySingle<Guid>("INSERT INTO tb_bill(billtypeid, billtotalamount) VALUES (@billtypeid, @total) RETURNING billid",
                new { billtypeid, total = lines.Sum(l => l.price * (decimal)l.qty) });
            return new[] { billid }.Concat(lines.Select(l => cnn.QuerySingle<Guid>(
                "INSERT INTO tb_billdetal(billid, billdetalitemid, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, contractdataid, billdetalstoredetalid) VALUES (@billid, @itemid, @qty, @price, @total, @contract, @store) RETURNING billdetalid",
                new { billid, itemid, l.qty, l.price, total = l.price * (decimal)l.qty, l.contract, l.store }))).ToArray();
        }

        [Fact]
        public void DongBo_RunIsRefusedWhileOneIsOpen_AndClosesWithItsCount()
        {
            // No run is open at first; themlanDongBo opens one with trangthai 1, which blocks a
            // new run until hoanthanhdongbo closes it with trangthai 2 and the given soluong.
            Assert.True(tb_dongbo.ktradongbo());
            var run = tb_dongbo.themlanDongBo();
            Assert.Equal(1, run.trangthai);
            Assert.False(tb_dongbo.ktradongbo());
            run.soluong = 3;
            tb_dongbo.hoanthanhdongbo(run);
            Assert.True(tb_dongbo.ktradongbo());
            using var core = dcCore.Connect();
            Assert.Equal((2, 3), core.QuerySingle<(int, int)>("SELECT trangthai, soluong FROM tb_dongbo WHERE dongboiid = @dongboiid", run));
        }

        [Fact]
        public void GetBillchuadongbo_TakesEveryBillOnTheFirstRun_ThenOnlyBillsAfterTheLastSynced()
        {
            using var core = dcCore.Connect();
            using var sales = dcbanhang.Connect();
            // Clearing every positive syncid in the main database makes this the first run,
            // whatever earlier tests synced.
            core.Execute("UPDATE tb_bill SET syncid = NULL WHERE syncid > 0");
            var first = AddBill(sales, 1, Guid.NewGuid(), (12000m, 2, Guid.Empty, Guid.NewGuid()));

            // The bill is stamped with the given run number 7, and its VAT total is 12000 × 2 =
            // 24000.
            var run1 = tb_bill.getBillchuadongbo(7);
            var bill = Assert.Single(run1, b => b.billid == first[0]);
            Assert.Equal(7, bill.syncid);
            Assert.Equal(first[1], Assert.Single(bill.billdetals).billdetalid);
            Assert.Equal(24000m, bill.billtotalamountvat);

            // The sync copies it into the main database with its ids; it is now the last synced bill.
            Assert.True(tb_bill.insertBillDongBoAsync(bill));
            Assert.Equal((7, 24000m), core.QuerySingle<(int, decimal)>("SELECT syncid, billdetalitemtotalamount::numeric FROM tb_bill JOIN tb_billdetal USING (billid) WHERE billdetalid = @id", new { id = first[1] }));

            var second = AddBill(sales, 1, Guid.NewGuid(), (5000m, 1, Guid.Empty, Guid.NewGuid()));
            // Bill first now has syncid 7 in the main database, so run 8 picks up only bill
            // second.
            var run2 = tb_bill.getBillchuadongbo(8);
            Assert.Equal(new[] { second[0] }, run2.Select(b => b.billid));
        }

        [Fact]
        public void GetBillchuadongbo_RepricesPurchaseLinesFromTheRememberedPrice_KeepingTheOldInVat()
        {
            using var core = dcCore.Connect();
            using var sales = dcbanhang.Connect();
            var item = sales.QuerySingle<Guid>("INSERT INTO tb_item(itemname, itemselltypeid) VALUES ('Paracetamol', 0) RETURNING itemid");
            var represent = Guid.NewGuid();
            // An earlier purchase (type 3) in the main database gives this item a price of 9000
            // under an empty contract, plus the represent id and name.
            core.Execute("INSERT INTO tb_bill(billtypeid, representid, rp_representname) VALUES (3, @represent, 'Đại diện A')", new { represent });
            core.Execute("INSERT INTO tb_billdetal(billid, billdetalitemid, billdetalitemprice, contractdataid) SELECT billid, @item, 9000, @c FROM tb_bill WHERE representid = @represent",
                new { item, represent, c = Guid.Empty });
            var ids = AddBill(sales, 3, item, (10000m, 10, Guid.Empty, Guid.NewGuid()));

            var bill = tb_bill.getBillchuadongbo(9).Single(b => b.billid == ids[0]);
            var line = bill.billdetals.Single();
            // The sales line of 10 at 10000 is repriced to 9000, giving 90000, while its VAT
            // fields keep 10000 and 100000. The bill totals follow the same split.
            Assert.Equal((9000m, 90000m, 10000m, 100000m), (line.billdetalitemprice, line.billdetalitemtotalamount, line.billdetalitempricevat, line.billdetalitemtotalamountvat));
            Assert.Equal((90000m, 100000m), (bill.billtotalamount, bill.billtotalamountvat));
            Assert.Equal((represent, "Đại diện A"), (bill.representid, bill.rp_representname));
        }

        [Fact]
        public void StoredetalUpserts_InsertNewBatches_AndUpdateOnlyQuantitiesOfKnownOnes()
        {
            var sd = new tb_storedetal
            {
                storedetalid = Guid.NewGuid(), storedetal_ownerid = Guid.NewGuid(), sd_itemid = Guid.NewGuid(), storedetaltypeid = 1,
                sd_itemquantity = 10, sd_itemremainingquantity = 10, sd_itemseries = 9000, sd_contractdataid = Guid.NewGuid(), sd_itemexpiry = new DateTime(2027, 1, 1)
            };
            // The first pair of calls inserts the batch into the main and report databases; the
            // second pair only updates it.
            tb_bill.updateStoredetalDongBo(sd);
            tb_bill.updateStoredetalBenhVien(sd);
            sd.sd_itemremainingquantity = 4;
            sd.sd_itemlockquantity = 1;
            sd.sd_itemseries = 1;
            tb_bill.updateStoredetalDongBo(sd);
            tb_bill.updateStoredetalBenhVien(sd);

            var core = Assert.Single(tb_bill.Core_GetStoredetals(new[] { sd.storedetalid }));
            // Remaining and lock take the new 4 and 1, but series keeps 9000 and the contract
            // stays unchanged.
            Assert.Equal((4d, 1d, 9000m, sd.sd_contractdataid), (core.sd_itemremainingquantity, core.sd_itemlockquantity, core.sd_itemseries, core.sd_contractdataid));
            using var report = dcBaoCao.Connect();
            Assert.Equal((4d, 10d), report.QuerySingle<(double, double)>("SELECT sd_itemremainingquantity, sd_itemquantity FROM tb_storedetal WHERE storedetalid = @storedetalid", sd));
        }

        [Fact]
        public void InsertBillBenhVien_WritesTheVatPricesIntoTheReportDatabase()
        {
            var bill = new tb_bill
            {
                billid = Guid.NewGuid(), billtypeid = 1, billdate = DateTime.Now, billtotalamount = 50m, billtotalamountvat = 70m,
                billdetals = new() { new tb_billdetal { billdetalid = Guid.NewGuid(), billdetalitemquantity = 1, billdetalitemprice = 50m, billdetalitempricevat = 70m, billdetalitemtotalamountvat = 70m, contractdataid = Guid.NewGuid() } }
            };
            // The report database gets the VAT figures: 70 for both the bill total and the line
            // price, not 50.
            Assert.True(tb_bill.insertBillBenhVienAsync(bill));
            using var report = dcBaoCao.Connect();
            Assert.Equal((70m, 70m), report.QuerySingle<(decimal, decimal)>("SELECT billtotalamount::numeric, billdetalitemprice::numeric FROM tb_bill JOIN tb_billdetal USING (billid) WHERE billid = @billid", bill));
        }

        [Fact]
        public void GetOwnerID_GivesTheLinesOfTheBillsOfTheGivenOwners()
        {
            using var core = dcCore.Connect();
            var owner = Guid.NewGuid();
            var ids = AddBill(core, 1, Guid.NewGuid(), (100m, 1, Guid.Empty, Guid.Empty));
            core.Execute("UPDATE tb_bill SET bill_ownerid = @owner WHERE billid = @id", new { owner, id = ids[0] });
            // There is one row per line of the owner's bills, carrying bill id, owner and line id.
            var row = Assert.Single(tb_bill.getOwnerID(new[] { owner }));
            Assert.Equal((ids[0], owner, ids[1]), (row.billid, row.bill_ownerid, row.billdetalid));
        }

        [Fact]
        public void DeleteBill_DropsTheGivenLines_RecomputingOrRemovingTheirBills()
        {
            using var sales = dcbanhang.Connect();
            var kept = AddBill(sales, 1, Guid.NewGuid(), (100m, 1, Guid.NewGuid(), Guid.Empty), (200m, 1, Guid.Empty, Guid.Empty));
            var gone = AddBill(sales, 1, Guid.NewGuid(), (50m, 1, Guid.Empty, Guid.Empty));
            // kept loses its 200 line and keeps its 100 line, so its total drops to 100. gone
            // loses its only line, so the bill itself is removed.
            tb_bill.deleteBill(new[] { kept[2], gone[1] });
            Assert.Equal(100m, sales.QuerySingle<decimal>("SELECT billtotalamount::numeric FROM tb_bill WHERE billid = @id", new { id = kept[0] }));
            Assert.Equal(1, sales.QuerySingle<int>("SELECT count(*) FROM tb_billdetal WHERE billid = @id", new { id = kept[0] }));
            Assert.Equal(0, sales.QuerySingle<int>("SELECT count(*) FROM tb_bill WHERE billid = @id", new { id = gone[0] }));
        }

        [Fact]
        public void XoaKho_ReadsTheBatchesWithoutContract_AndSyncDeletesOnlyTheListedEmptyOnes()
        {
            using var sales = dcbanhang.Connect();
            Guid Batch(Guid contract, double remaining) => sales.QuerySingle<Guid>(
                "INSERT INTO tb_storedetal(sd_contractdataid, sd_itemquantity, sd_itemremainingquantity) VALUES (@contract, 5, @remaining) RETURNING storedetalid", new { contract, remaining });
            var free = Batch(Guid.Empty, 0);
            var freeLeft = Batch(Guid.Empty, 2);
            var contract = Batch(Guid.NewGuid(), 0);

            // free has no contract and is listed; contract has a contract and is not.
            var dangCon = tb_bill.GetStoredetalDangCon().Select(x => x.storedetalid).ToList();
            Assert.Contains(free, dangCon);
            Assert.DoesNotContain(contract, dangCon);

            // Of the three ids, only free is deleted: it has no contract and 0 remaining. freeLeft
            // still holds 2, and contract has a contract.
            tb_bill.DeleteStoredetals(new[] { free, freeLeft, contract }, false);
            Assert.Equal(new[] { freeLeft, contract }.OrderBy(x => x), tb_bill.GetStoredetals(new[] { free, freeLeft, contract }).Select(x => x.storedetalid).OrderBy(x => x));
        }
    }
}
