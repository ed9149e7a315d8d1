/*
 * Tests the sale tab's data paths in two parts: a prescription answer served over HTTP from a temp
 * JSON file and parsed into prescriptionobject and donEHC lists, then stock, return, contract,
 * bank and receipt queries against the shared test database. The database tests join the "db"
 * collection, so DatabaseFixture has set dcCore's connection before any of them runs. Each test
 * makes fresh Guids for its warehouse, item or contract, so rows left by other tests stay out of
 * the exact lists it asserts. Batch and Sold insert tb_storedetal, tb_bill and tb_billdetal rows
 * directly, and Save writes a bill in the shape the receipt reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Dapper;
using medicine.DataContext;
using medicine.Resources;
using PrescriptionService;
using Xunit;

namespace medicine.Tests
{
    /// <summary>
    /// The sale tab's prescription load (BanThuocViewModel.GetBillEHCExec) against the stand-in
    /// service, parsed as that method parses it.
    /// </summary>
    public class PrescriptionLoadTests
    {
        /// <summary>
        /// The JSON has two top-level keys, donthuoc and thuoc, one per route. The test expects
        /// /donthuoc?donthuocid=7 to give the donthuoc entry with that id, and /duoc/v2/thuoc?id=8
        /// to give the lines of thuoc entry 8, with that entry's patientcode and userid_bacsi
        /// copied onto every line.
        /// </summary>
        [Fact]
        public void Prescription_FromTheService_ParsesAsTheSaleTabReadsIt()
        {
            string file = Path.GetTempFileName();
            // pd_itemid is a JSON string, so both sides of the id check go through Guid.Parse. The
            // second thuoc line has no serviceid, and its code contains a comma.
            File.WriteAllText(file, @"{
  ""donthuoc"": [ { ""donthuocid"": 7, ""doctorname"": ""BS An"", ""doctorid"": 501, ""patientcode"": 90001, ""patientname"": ""Bình"",
                  ""medicines"": [ { ""pd_itemid"": ""0195a3f0-0000-7000-8000-000000000001"", ""pd_itemcode"": ""PARA"", ""pd_itemquatity"": 10 } ] } ],
  ""thuoc"": [ { ""id"": 8, ""patientcode"": ""BN8"", ""userid_bacsi"": 502,
                 ""lines"": [ { ""servicecode"": ""PARA"", ""thuoc_soluong"": 6, ""serviceid"": ""0195a3f0-0000-7000-8000-000000000001"" },
                              { ""servicecode"": ""VITC,100"", ""thuoc_soluong"": 20 } ] } ]
}");
            // Binding port 0 lets the OS pick a free port. The listener is stopped at once so the
            // server can bind that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Disposing the server at the end of the using block releases the port before the temp
            // file is deleted.
            using (PrescriptionServer.Start(port, file))
            {
                // "nt7": the first prescription of the donthuoc answer, its drug ids read by Guid.Parse.
                var nt = JsonSerializer.Deserialize<List<prescriptionobject>>(Api115.Gethtml($"http://127.0.0.1:{port}/donthuoc?donthuocid=7")).First();
                Assert.Equal(90001, nt.patientcode);
                Assert.Equal(501, nt.doctorid);
                var med = Assert.Single(nt.medicines);
                Assert.Equal(Guid.Parse("0195a3f0-0000-7000-8000-000000000001"), Guid.Parse(med.pd_itemid));
                Assert.Equal(10, med.pd_itemquatity);

                // "8": one donEHC per line, each carrying the prescription's patient and doctor.
                var lines = JsonSerializer.Deserialize<List<donEHC>>(Api115.Gethtml($"http://127.0.0.1:{port}/duoc/v2/thuoc?id=8"));
                // The order follows the lines array in the file: PARA first, then VITC,100.
                Assert.Equal(new[] { "PARA", "VITC,100" }, lines.Select(x => x.servicecode));
                Assert.All(lines, x => { Assert.Equal("BN8", x.patientcode); Assert.Equal(502, x.userid_bacsi); });
                Assert.Equal(6, lines[0].thuoc_soluong);

                // An unknown code is an empty list: the "Không có đơn trên hệ thống" path.
                Assert.Empty(JsonSerializer.Deserialize<List<donEHC>>(Api115.Gethtml($"http://127.0.0.1:{port}/duoc/v2/thuoc?id=9")));
            }
            File.Delete(file);
        }
    }

    /// <summary>
    /// Joining the "db" collection makes xUnit build DatabaseFixture first, which sets
    /// dcCore.connectString before any Connect call.
    /// </summary>
    [Collection("db")]
    public class SaleStoreTests
    {
        /// <summary>
        /// The fixture parameter is taken only so xUnit creates it; no member of it is read.
        /// </summary>
        public SaleStoreTests(DatabaseFixture db) { }

        /// <summary>
        /// Inserts one tb_storedetal row and returns its generated storedetalid. Type 1 rows are
        /// plain batches here; a type 2 row whose master is another batch is a child row that
        /// getStore nets against that batch. By default master and contract stay Guid.Empty, expiry
        /// stays null and price stays 0.
        /// </summary>
        static Guid Batch(Guid wh, Guid item, double quantity, double remaining, int type = 1, Guid master = default,
            DateTime? expiry = null, Guid contract = default, decimal price = 0)
        {
            using (var cnn = dcCore.Connect())
            {
                return cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(storedetaltypeid, warehouseid, sd_itemid, sd_itemquantity, sd_itemremainingquantity, storedetal_masterid, sd_itemexpiry, sd_contractdataid, sd_itemsellprice) " +
                    "VALUES (@type, @wh, @item, @quantity, @remaining, @master, @expiry, @contract, @price) RETURNING storedetalid",
                    new { type, wh, item, quantity, remaining, master, expiry, contract, price });
            }
        }

        /// <summary>
        /// Writes a bill with one line: first the tb_bill row with its type, warehouse and date,
        /// then a tb_billdetal row that points at the given batch with contractdataid set to
        /// Guid.Empty. Type 1 is a sale and type 2 a return in getStoreReturn's test.
        /// </summary>
        static void Sold(Guid wh, Guid item, Guid batch, int billtypeid, double quantity, decimal price, DateTime billdate, string invoice = null)
        {
            using (var cnn = dcCore.Connect())
            {
                var billid = cnn.QuerySingle<Guid>("INSERT INTO tb_bill(billtypeid, warehouseid, billdate) VALUES (@billtypeid, @wh, @billdate) RETURNING billid", new { billtypeid, wh, billdate });
                cnn.Execute("INSERT INTO tb_billdetal(billid, billdetalitemid, billdetalstoredetalid, billdetalitemquantity, billdetalitemprice, invoice, contractdataid) VALUES (@billid, @item, @batch, @quantity, @price, @invoice, @contract)",
                    new { billid, item, batch, quantity, price, invoice, contract = Guid.Empty });
            }
        }

        /// <summary>
        /// Expected result: the batch expiring in 5 days drops out because 0 remains, and the batch
        /// in another warehouse is not listed. The two left come soonest expiry first (20 days,
        /// then 200). later's quantity is its own 10 less its child's 3, which is 7. The test
        /// expects sd_itemexpirytype 2 for the 20-day batch and 0 for the 200-day batch.
        /// </summary>
        [Fact]
        public void GetStore_NetsChildRowsSortsByExpiryAndIsNullWithoutStock()
        {
            Guid wh = Guid.NewGuid(), item = Guid.NewGuid();
            var later = Batch(wh, item, 10, 6, expiry: DateTime.Today.AddDays(200));
            Batch(wh, item, 3, 3, type: 2, master: later);
            var soon = Batch(wh, item, 4, 4, expiry: DateTime.Today.AddDays(20));
            Batch(wh, item, 5, 0, expiry: DateTime.Today.AddDays(5));
            Batch(Guid.NewGuid(), item, 9, 9);

            var batches = tb_storedetal.getStore(item, wh).ToList();
            Assert.Equal(new[] { soon, later }, batches.Select(x => x.storedetalid));
            Assert.Equal(new[] { 2, 0 }, batches.Select(x => x.sd_itemexpirytype));
            Assert.Equal(7, batches[1].sd_itemquantity);
            // A drug with no stock: null, which the item setter and the prescription load must take.
            Assert.Null(tb_storedetal.getStore(Guid.NewGuid(), wh));
        }

        /// <summary>
        /// Trace for lot: a sale of 5 (type 1) less a return of 2 (type 2) gives 3 returnable, at
        /// the line price of 1000. The sale dated six days ago is outside the window, and the sale
        /// carrying invoice HD01 is left out, so lot is the only row returned.
        /// </summary>
        [Fact]
        public void GetStoreReturn_NetsSalesAgainstReturnsOfTheLastFiveDays()
        {
            Guid wh = Guid.NewGuid(), item = Guid.NewGuid();
            var lot = Batch(wh, item, 10, 0);
            Sold(wh, item, lot, 1, 5, 1000m, DateTime.Now);
            Sold(wh, item, lot, 2, 2, 1000m, DateTime.Now);
            Sold(wh, item, Batch(wh, item, 10, 0), 1, 4, 1000m, DateTime.Now.AddDays(-6));
            Sold(wh, item, Batch(wh, item, 10, 0), 1, 4, 1000m, DateTime.Now, invoice: "HD01");

            var lots = tb_storedetal.getStoreReturn(item, wh).ToList();
            var only = Assert.Single(lots);
            Assert.Equal(lot, only.storedetalid);
            Assert.Equal(3, only.sd_itemremainingquantity);
            Assert.Equal(1000m, only.sd_itemsellprice);
            Assert.Empty(tb_storedetal.getStoreReturn(Guid.NewGuid(), wh));
        }

        /// <summary>
        /// The item code gets a random suffix so the lookup by servicecode finds only this test's
        /// item.
        /// </summary>
        [Fact]
        public void GetStoresWithFullCT_GivesContractBatchesOnlyWhenEveryDrugIsCovered()
        {
            Guid wh = Guid.NewGuid(), contract = Guid.NewGuid();
            string code = "CT" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Guid item;
            using (var cnn = dcCore.Connect())
            {
                // itemtl 13 gives a target share (tllon) of 26 %; with no sales yet the share is 0.
                item = cnn.QuerySingle<Guid>("INSERT INTO tb_item(itemcode, itemname, itemtl) VALUES (@code, 'Thuốc HĐ', 13) RETURNING itemid", new { code });
            }
            // The contract batch holds 5 at price 2000. The free batch holds 10 and has no
            // contract.
            var contracted = Batch(wh, item, 5, 5, contract: contract, price: 2000m);
            Batch(wh, item, 10, 10);

            // A request for 3 fits in the contract batch, so only that batch comes back. A request
            // for 6 is more than its 5, so the result is empty, even though the free batch alone
            // holds 10.
            var covered = tb_storedetal.getStoresWithFullCT(new List<donEHC> { new donEHC { servicecode = code, thuoc_soluong = 3 } }, wh);
            Assert.Equal(new[] { contracted }, covered.Select(x => x.storedetalid));
            Assert.Empty(tb_storedetal.getStoresWithFullCT(new List<donEHC> { new donEHC { servicecode = code, thuoc_soluong = 6 } }, wh));
        }

        [Fact]
        public void Banks_OfTheUserAndWarehouse_AndTheTransferQr()
        {
            Guid user = Guid.NewGuid(), wh = Guid.NewGuid();
            // Inserts an enabled or disabled bank with Postgres uuid arrays for the allowed users
            // and warehouses; a null array leaves that column null.
            Guid Bank(bool enable, Guid[] users, Guid[] whs)
            {
                using (var cnn = dcCore.Connect())
                    return cnn.QuerySingle<Guid>("INSERT INTO tb_bank(bankcode, bankacqid, banknumber, bankenable, ismain, bankuserid, bankwarehouse) VALUES ('BIDV', '970418', '123456789', @enable, false, @users, @whs) RETURNING bankid",
                        new { enable, users, whs });
            }
            var mine = Bank(true, new[] { user }, null);
            var everyone = Bank(true, null, new[] { wh });
            var otherUser = Bank(true, new[] { Guid.NewGuid() }, null);
            var otherWarehouse = Bank(true, null, new[] { Guid.NewGuid() });
            var disabled = Bank(false, null, null);

            // The test expects a bank to be listed when its user list holds this user or its
            // warehouse list holds this warehouse. A bank that lists only another user or another
            // warehouse is not listed, and neither is the disabled bank.
            var banks = tb_bank.getBanks(user, wh).ToList();
            Assert.Contains(mine, banks.Select(x => x.bankid));
            Assert.Contains(everyone, banks.Select(x => x.bankid));
            Assert.DoesNotContain(otherUser, banks.Select(x => x.bankid));
            Assert.DoesNotContain(otherWarehouse, banks.Select(x => x.bankid));
            Assert.DoesNotContain(disabled, banks.Select(x => x.bankid));

            // VietQR payload with the amount truncated to whole đồng and the CRC16-CCITT at the end.
            Assert.Equal("00020101021238530010A0000007270123000697041801091234567890208QRIBFTTA530370454061500005802VN62100806abc1236304E7AE",
                banks.First(x => x.bankid == mine).getQRCode(150000.75m, "abc123"));
        }

        /// <summary>Saves a bill and its one line with the columns insertBillBanHang writes (its body names MessageBox).</summary>
        static Guid Save(tb_bill bill, string name, double quantity)
        {
            // The tb_bill object itself is the parameter set, so Dapper binds the @ names to its
            // properties. The line's unit price is the total divided by the quantity; for example,
            // a 100000 sale with quantity 2 gives 50000.
            using var cnn = dcCore.Connect();
            var billid = cnn.QuerySingle<Guid>("INSERT INTO tb_bill(billtypeid, invoicepaymethod, billtotalamount, billcash, billchange, billtransfer) VALUES (@billtypeid, @invoicepaymethod, @billtotalamount, @billcash, @billchange, @billtransfer) RETURNING billid", bill);
            cnn.Execute("INSERT INTO tb_billdetal(billid, billdetalitemname, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount) VALUES (@billid, @name, @quantity, @price, @total)",
                new { billid, name, quantity, price = bill.billtotalamount / (decimal)quantity, total = bill.billtotalamount });
            return billid;
        }

        /// <summary>
        /// Pair writes the return first and then the sale; DocBillPosViewModel is built from both
        /// bill ids.
        /// </summary>
        [Fact]
        public void CombinedReceipt_GivesSaleLessReturnInWordsWithTheSavedChange()
        {
            (Guid sale, Guid back) Pair(decimal saleTotal, decimal returnTotal, decimal cash)
            {
                // TraThuocViewModel.payItemsReturn: the return first, then the sale with the return counted as cash.
                var billReturn = new tb_bill { billtotalamount = returnTotal, billtypeid = 2, invoicepaymethod = "Tiền mặt" };
                // The return counts as paid in full, so its cash equals its total.
                billReturn.billcash = billReturn.billtotalamount;
                var bill = new tb_bill { billtypeid = 1, invoicepaymethod = "Tiền mặt", billtotalamount = saleTotal, billcash = cash };
                Guid back = Save(billReturn, "Thuốc trả", 1);
                // The return's total is added to the sale's cash. In the first case that is 80000
                // + 30000 = 110000 against a 100000 sale.
                bill.billcash += billReturn.billtotalamount;
                return (Save(bill, "Thuốc bán", 2), back);
            }
            // Trace: total 100000 − 30000 = 70000, change 110000 − 100000 = 10000. The lines come
            // back as quantity 2 for the sale and −1 for the return.
            var (sale, back) = Pair(100000, 30000, 80000);
            var receipt = new medicine.Document.DocBillPosViewModel(sale, back);
            Assert.Equal(70000m, receipt.bill.billtotalamount);
            Assert.Equal("Bảy mươi nghìn đồng", receipt.bill.billtotalamountinwords);
            Assert.Equal(10000m, receipt.bill.billchange);
            Assert.Equal(new[] { 2.0, -1 }, receipt.billdetals.Select(x => x.billdetalitemquantity));
            Assert.Equal("HÓA ĐƠN TRẢ HÀNG/BÁN HÀNG", receipt.tenhoadon);

            // A return worth more than the sale: the total is negative and read out with "Âm ".
            (sale, back) = Pair(20000, 30000, 0);
            // With 20000 sold, 30000 returned and no cash, the cash becomes 30000. The change is
            // 30000 − 20000 = 10000 and the total is −10000.
            receipt = new medicine.Document.DocBillPosViewModel(sale, back);
            Assert.Equal(-10000m, receipt.bill.billtotalamount);
            Assert.Equal("Âm Mười nghìn đồng", receipt.bill.billtotalamountinwords);
            Assert.Equal(10000m, receipt.bill.billchange);
        }
    }
}
