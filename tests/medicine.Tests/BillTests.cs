/*
 * Exercises the bill and bill-line data calls against the shared test database: sales lists,
 * purchase balances, debt close-offs, supplier and representative lookup, and e-invoice issue. Two
 * static helpers insert raw tb_bill and tb_billdetal rows through Dapper and return their
 * generated ids. Each test builds its own purchases, returns, payments and discounts, linked
 * through master ids, and then checks what the data layer computes from them. Tests that change
 * static state (Account.applicationType, einvoice.host, Config.configs) or add close-off rows undo
 * it in finally blocks, so later tests in the collection see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using EInvoiceStub;
using medicine.DataContext;
using medicine.Resources;
using Xunit;

namespace medicine.Tests
{
    /// <summary>
    /// Joining the xUnit "db" collection gives these tests the shared DatabaseFixture and keeps
    /// them from running in parallel with other classes in that collection.
    /// </summary>
    [Collection("db")]
    public class BillTests
    {
        /// <summary>
        /// The fixture is only requested so that xUnit sets up the database before any test here
        /// runs.
        /// </summary>
        public BillTests(DatabaseFixture db) { }

        /// <summary>
        /// Inserts a bill header with a fixed supplier name and returns its id. The default Guid
        /// for master or supplier stores Guid.Empty rather than NULL. The type codes these tests
        /// rely on are 1 sale, 2 customer return, 3 purchase, 4 return to supplier, 5 payment and 6
        /// discount.
        /// </summary>
        static Guid Bill(int type, DateTime date, Guid master = default, decimal total = 0, Guid supplier = default)
        {
            using var cnn = dcCore.Connect();
            return cnn.QuerySingle<Guid>("INSERT INTO tb_bill(billtypeid, billdate, bill_masterid, billtotalamount, supplierid, sp_suppliername) VALUES (@type, @date, @master, @total, @supplier, 'NCC test') RETURNING billid",
                new { type, date, master, total, supplier });
        }

        /// <summary>
        /// The line total is always quantity × price. Payment and discount lines are built with
        /// quantity 0, so the tests overwrite their totals afterwards with an UPDATE.
        /// </summary>
        static Guid Line(Guid bill, double quantity, decimal price, decimal pricevat = 0, Guid master = default, Guid contract = default, Guid batch = default)
        {
            using var cnn = dcCore.Connect();
            return cnn.QuerySingle<Guid>("INSERT INTO tb_billdetal(billid, billdetalitemquantity, billdetalitemprice, billdetalitempricevat, billdetalitemtotalamount, billdetal_masterid, contractdataid, billdetalstoredetalid) VALUES (@bill, @quantity, @price, @pricevat, @total, @master, @contract, @batch) RETURNING billdetalid",
                new { bill, quantity, price, pricevat, total = (decimal)quantity * price, master, contract, batch });
        }

        [Fact]
        public void BillList_HoldsTheLastDaysSalesAndReturns_AndFindsOneById()
        {
            // One row of each kind, plus a sale dated two days back, so that both the type filter
            // and the time window are checked.
            Guid sale = Bill(1, DateTime.Now), back = Bill(2, DateTime.Now), purchase = Bill(3, DateTime.Now), old = Bill(1, DateTime.Now.AddDays(-2));
            // getBillByTime(24) is expected to return only sales and customer returns from the
            // last 24 hours.
            var ids = tb_bill.getBillByTime(24).Select(x => x.billid).ToList();
            Assert.Contains(sale, ids);
            Assert.Contains(back, ids);
            Assert.DoesNotContain(purchase, ids);
            Assert.DoesNotContain(old, ids);

            Assert.Equal(1, tb_bill.getBillByID(sale).billtypeid);
            // An unknown id yields null rather than an exception.
            Assert.Null(tb_bill.getBillByID(Guid.NewGuid()));
        }

        [Fact]
        public void PurchaseBalances_SubtractReturnsPaymentsAndDiscounts()
        {
            DateTime now = DateTime.Now;
            // The purchase is worth 13000; its balance is derived below from the child bills that
            // point at it.
            Guid purchase = Bill(3, now, total: 13000), batch;
            using (var cnn = dcCore.Connect())
            {
                // The batch as insertBillNhaphang writes it (no owner), and its return child as insertBillTrahang does.
                batch = cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(sd_itemquantity, sd_itemremainingquantity) VALUES (10, 10) RETURNING storedetalid");
                // A return row of 2 whose master and owner are the batch. It leaves the batch's
                // remaining quantity at 10 − 2 = 8, even though sd_itemremainingquantity itself
                // still reads 10.
                cnn.Execute("INSERT INTO tb_storedetal(sd_itemquantity, storedetal_masterid, storedetaltypeid, storedetal_ownerid) VALUES (2, @batch, 2, @batch)", new { batch });
            }
            // Quantity 10 at 1300, with a VAT-column price of 1100. The contract id makes this a
            // contract line, which the discount query needs.
            Guid line = Line(purchase, 10, 1300, 1100, contract: Guid.NewGuid(), batch: batch);
            // Return to supplier: what is left of the batch.
            Assert.Equal(8, tb_billdetal.getBilldetalReturnByBillid(purchase).Single().itemremainingquantity);
            // Return to supplier of 2 × 1300 = 2600 against the purchase line.
            Line(Bill(4, now, purchase, 2600), 2, 1300, master: line);
            // Payment bill of 3000; its line total is set by the UPDATE after this, because Line
            // would compute 0 × 0.
            Line(Bill(5, now, purchase, 3000), 0, 0, master: line);
            using (var cnn = dcCore.Connect())
                cnn.Execute("UPDATE tb_billdetal SET billdetalitemtotalamount = 3000 WHERE billdetal_masterid = @line AND billdetalitemquantity = 0", new { line });
            // Discount bill of 500, with one line whose total is also forced to 500.
            Guid discount = Bill(6, now, purchase, 500);
            Line(discount, 0, 500, master: line);
            using (var cnn = dcCore.Connect())
                cnn.Execute("UPDATE tb_billdetal SET billdetalitemtotalamount = 500 WHERE billid = @discount", new { discount });

            // The purchase list owes the total less returns, payments and discounts.
            Assert.Equal(13000m - 2600 - 3000 - 500, tb_bill.getBillNhapByTime(DateTime.MinValue, DateTime.Today.AddDays(1)).Single(x => x.billid == purchase).billcongno);
            try
            {
                // Payment: the 8 kept at the purchase price, less the 3000 paid.
                Assert.Equal(8 * 1300m - 3000, tb_billdetal.getBilldetalPay(purchase).Single().conno);
                // With applicationType 0 the contract discount query returns null.
                Assert.Null(tb_billdetal.getBilldetalPayChietKhauuu(purchase));
                // Setting applicationType to 1 switches the payment basis to the VAT-column price;
                // the finally block restores 0.
                Account.applicationType = 1;
                var pay = tb_billdetal.getBilldetalPay(purchase).Single();
                // 8 × 1100 − 3000 = 5800.
                Assert.Equal(8 * 1100m - 3000, pay.conno);
                Assert.Equal(2, pay.billdetalreturnitemquantity);
                // Discount on a contract line: the 8 at price less VAT price, less the 500 given.
                Assert.Equal(8 * 200m - 500, tb_billdetal.getBilldetalPayChietKhauuu(purchase).Single().conno);
            }
            finally
            {
                Account.applicationType = 0;
            }
            // DynamicCongNo reports both figures for the line whatever the applicationType: conno
            // 5800 and connock 1600 − 500 = 1100.
            var debt = tb_billdetal.DynamicCongNo(DateTime.MinValue, DateTime.MaxValue).Single(x => x.billdetalid == line);
            Assert.Equal(8 * 1100m - 3000, (decimal)debt.conno);
            Assert.Equal(8 * 200m - 500, (decimal)debt.connock);
        }

        [Fact]
        public void DebtCloseOff_CarriesEveryOpenLineAndTakesPurchasesUpToItsDate()
        {
            var user = Guid.NewGuid();
            // Purchase p1 falls before the first close-off date. Its line l1 gets a return of 2
            // and a 3000 payment, while l1b stays untouched.
            Guid p1 = Bill(3, new DateTime(2001, 1, 10));
            Guid l1 = Line(p1, 10, 1000), l1b = Line(p1, 4, 500);
            Line(Bill(4, new DateTime(2001, 1, 15), p1), 2, 1000, master: l1);
            Guid pay = Bill(5, new DateTime(2001, 1, 20), p1);
            Line(pay, 0, 0, master: l1);
            // Purchase p2 is dated after the first close-off and before the second, so it only
            // appears in the second.
            Guid p2 = Bill(3, new DateTime(2001, 2, 10));
            Guid l2 = Line(p2, 5, 2000);
            using var cnn = dcCore.Connect();
            // Sets the payment total directly, because the zero-quantity line from Line is worth
            // 0.
            cnn.Execute("UPDATE tb_billdetal SET billdetalitemtotalamount = 3000 WHERE billid = @pay", new { pay });
            // Collects every close-off id so the finally block can delete them along with their
            // info rows.
            var made = new List<Guid>();
            try
            {
                // Creates a close-off for the date and finds it again by this test's random user
                // id and date. It then reads the info rows for p1 and p2 only, because the
                // close-off covers every open line in the database.
                Dictionary<Guid, (double q, decimal d)> CloseOff(DateTime date)
                {
                    tb_debtconfirmation.insert(new tb_debtconfirmation { dcf_date = date, dcf_userid = user });
                    Guid id = tb_debtconfirmation.selectAll().First(x => x.dcf_userid == user && x.dcf_date == date).debtconfirmationid;
                    made.Add(id);
                    return cnn.Query<(Guid, double, decimal)>("SELECT billdetalid, dcfi_quantity, debtvalue::numeric FROM tb_debtconfirmationinfo WHERE debtconfirmationid = @id AND billid IN (@p1, @p2)", new { id, p1, p2 })
                        .ToDictionary(x => x.Item1, x => (x.Item2, x.Item3));
                }
                var first = CloseOff(new DateTime(2001, 1, 31));
                // l1 keeps 10 − 2 = 8 units, and its debt is 10000 − 2000 returned − 3000 paid =
                // 5000.
                Assert.Equal((8d, 10000m - 2000 - 3000), first[l1]);
                Assert.Equal((4d, 2000m), first[l1b]);
                // p2 is left out, since its date is after this close-off.
                Assert.Equal(2, first.Count);

                // A later payment on l1. The UPDATE after it excludes the first payment bill, so
                // only the new line is set to 1000.
                Line(Bill(5, new DateTime(2001, 2, 15), p1), 0, 0, master: l1);
                cnn.Execute("UPDATE tb_billdetal SET billdetalitemtotalamount = 1000 WHERE billdetal_masterid = @l1 AND billdetalitemquantity = 0 AND billid <> @pay", new { l1, pay });
                var second = CloseOff(new DateTime(2001, 2, 28));
                // l1 carries 5000 from before, less the new 1000, leaving 4000; the quantity stays
                // at 8.
                Assert.Equal((8d, 4000m), second[l1]);
                // l1b had no activity and is carried again unchanged.
                Assert.Equal((4d, 2000m), second[l1b]);
                Assert.Equal((5d, 10000m), second[l2]);
                Assert.Equal(3, second.Count);
            }
            finally
            {
                cnn.Execute("DELETE FROM tb_debtconfirmationinfo WHERE debtconfirmationid = ANY(@made); DELETE FROM tb_debtconfirmation WHERE debtconfirmationid = ANY(@made);", new { made = made.ToArray() });
            }
        }

        [Fact]
        public void DebtCloseOffLines_OpenOnlyForAChosenCloseOff()
        {
            // WindowDebtConfirmation's "Xem công nợ" reads the id of the close-off chosen in the list.
            var vm = new Dialog.WindowDebtConfirmationVM();
            // The command stays disabled until a close-off has been chosen.
            Assert.False(vm.CommandXuatCongNo.CanExecute(null));
            vm.debtconfirmation = new tb_debtconfirmation();
            Assert.True(vm.CommandXuatCongNo.CanExecute(null));
        }

        [Fact]
        public void SuppliersAndRepresentatives_AreFoundByTextCodeOrId()
        {
            // A random code keeps these rows apart from other data, so the Single lookups below
            // find exactly one.
            string code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var cnn = dcCore.Connect())
            {
                // The representative's supplier column gets the array literal '{1}'; it is read
                // back below as an int array.
                cnn.Execute("INSERT INTO tb_supplier(suppliercode, suppliername, suppliertaxcode) VALUES (@code, 'Công ty Dược Hà Nội', '0101'); INSERT INTO tb_represent(representcode, representname, supplier) VALUES (@code, 'Trần Thị Bình', '{1}')", new { code });
            }
            tb_supplier supplier = tb_supplier.getall().Single(x => x.suppliercode == code);
            // The unaccented, lowercase query matches the accented supplier name, so filter
            // ignores both diacritics and case.
            Assert.True(supplier.filter("duoc ha noi"));
            // enter matches the code case-insensitively and the id as text, and rejects unrelated
            // text.
            Assert.True(supplier.enter(code.ToLower()));
            Assert.True(supplier.enter(supplier.supplierid.ToString()));
            Assert.False(supplier.enter("khác"));

            tb_represent represent = tb_represent.getall().Single(x => x.representcode == code);
            Assert.Equal(new[] { 1 }, represent.supplier);
            Assert.True(represent.filter("tran thi"));
            Assert.True(represent.enter(represent.representid.ToString()));

            // Changing a purchase's representative also marks its batches.
            using var cnn2 = dcCore.Connect();
            Guid batch = cnn2.QuerySingle<Guid>("INSERT INTO tb_storedetal(sd_itemquantity) VALUES (1) RETURNING storedetalid");
            Guid purchase = Bill(3, DateTime.Now);
            Line(purchase, 1, 100, batch: batch);
            // updateRepresent changes the bill's representative name and also writes the
            // representative id to the batch behind each of its lines.
            tb_bill.updateRepresent(tb_bill.getBillByID(purchase), represent);
            Assert.Equal("Trần Thị Bình", tb_bill.getBillByID(purchase).rp_representname);
            Assert.Equal(represent.representid, cnn2.QuerySingle<Guid>("SELECT sd_representid FROM tb_storedetal WHERE storedetalid = @batch", new { batch }));
        }

        [Fact]
        public async Task EInvoice_IssuesTheSaleWithTheRow6Credential_AndMarksItsLines()
        {
            // An in-process stub e-invoice service that accepts only the given account.
            using var server = new EInvoiceServer(0, "nhathuoc", "mk@2026");
            server.Start();
            // The host and configs are saved here and restored in finally, because both are static
            // and shared with other tests.
            string host = einvoice.host;
            var configs = Config.configs;
            try
            {
                einvoice.host = server.BaseUrl;
                // tb_config row 6 holds the credential already Base64-encoded, as getToken sends it.
                Config.configs = new[] { new tb_config { configindex = 6, configvaluetext = Convert.ToBase64String(Encoding.UTF8.GetBytes("nhathuoc:mk@2026")) } };
                Guid sale = Bill(1, DateTime.Now);
                Line(sale, 10, 1500, contract: Guid.NewGuid());
                Line(sale, 2, 4000, contract: Guid.NewGuid());
                // As BillsViewModel.CommandExporteInvoice builds it from the bill's lines.
                var idts = tb_billdetal.getBilldetalByBillid(sale).Select(i => new invoicedetal { Name = i.billdetalitemname, Unit = i.billdetalitemunit, Quantity = (decimal)i.billdetalitemquantity, Price = i.billdetalitemprice,
                    Total = (decimal)i.billdetalitemquantity * i.billdetalitemprice, Amount = (decimal)i.billdetalitemquantity * i.billdetalitemprice }).ToList();
                // The bill id in base 36 is the ERPID sent to the service and later stamped on the
                // lines.
                string erpid = hotro.GuidToBase36(sale);
                var invoice = new invoiceHDDT { ERPID = erpid, Serial = "K26TNT", Pattern = "2K--TNT", PaymentMethod = "Tiền mặt/Chuyển khoản", VATRate = -1, Products = idts, Total = idts.Sum(x => x.Total), Amount = idts.Sum(x => x.Amount) };
                // getToken builds the credential from config row 6; the response is a JSON array,
                // and its first element describes the issued invoice.
                var issued = JsonDocument.Parse(await einvoice.sendHDDT(await einvoice.getToken(), invoice)).RootElement[0];
                Assert.Equal(erpid, issued.GetProperty("ERPID").GetString());
                // An empty Errors string means the stub accepted the invoice.
                Assert.Equal("", issued.GetProperty("Errors").GetString());

                // Every line is marked with the key, which refuses a second export of the bill.
                Assert.Equal(2, tb_billdetal.updateBilldetalInvoice(sale, erpid));
                Assert.All(tb_billdetal.getBilldetalByBillid(sale), x => Assert.Equal(erpid, x.invoice));
            }
            finally
            {
                einvoice.host = host;
                Config.configs = configs;
            }
        }
    }
}
