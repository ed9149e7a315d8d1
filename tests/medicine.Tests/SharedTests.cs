/*
 * Checks the shared helpers without a database: LZMA string packing, SHA-256 hex, reading amounts
 * in Vietnamese words and day/month/year parsing. It then runs two dcCore checks inside the "db"
 * collection: query reporting a failed statement, and the per-batch quantity check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using medicine.DataContext;
using medicine.Resources;
using Xunit;

namespace medicine.Tests
{
    public class SharedTests
    {
        [Fact]
        public void CompressString_RoundTripsInItsDocumentedLayout()
        {
            // config.txt is rewritten in this form after the first start.
            string config = "{\"Host\":\"127.0.0.1\",\"Database\":\"nhà thuốc\"}";
            string packed = CompressString.LZMACompress(config);
            byte[] bytes = System.Convert.FromBase64String(packed);
            // After Base64 decoding, the Int64 at byte 5, following the 5 LZMA property bytes,
            // holds the input's UTF-8 byte count. "nhà thuốc" makes this differ from the character
            // count.
            Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(config), BitConverter.ToInt64(bytes, 5));
            Assert.Equal(config, CompressString.LZMADecompress(packed));
        }

        [Fact]
        public void Crypt_Sha256_GivesTheKnownDigest()
        {
            // The expected value is the lower-case hex form of the digest.
            Assert.Equal("13e228567e8249fce53337f25d7970de3bd68ab2653424c7b8f9fd05e33caedf", Crypt.sha256("abc"));
        }

        [Fact]
        public void Money_ReadsAmountsInWords()
        {
            Assert.Equal("Một triệu hai trăm năm mươi nghìn đồng", Money.AmountInWords(1250000));
            Assert.Equal("Mười đồng", Money.AmountInWords(10));
        }

        [Fact]
        public void Date_ParsesDayMonthYearAndRefusesBadDates()
        {
            // The day comes first, so 05/03/2024 is 5 March. The third argument supplies the time
            // of day.
            Assert.True(Date.tryConvertDatetime("05/03/2024", out DateTime d, "14:30"));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), d);
            // An impossible day, the ISO order and an hour of 24 each give false.
            Assert.False(Date.tryConvertDatetime("31/02/2024", out _));
            Assert.False(Date.tryConvertDatetime("2024-03-05", out _));
            Assert.False(Date.tryConvertDatetime("05/03/2024", out _, "24:00"));
        }
    }

    [Collection("db")]
    public class CoreDatabaseTests
    {
        public CoreDatabaseTests(DatabaseFixture db) { }

        [Fact]
        public void Query_OnABadStatement_ReturnsFalse()
        {
            // A failing statement returns false and leaves rows null rather than throwing.
            Assert.False(dcCore.query("SELECT * FROM no_such_table", out IEnumerable<object> rows));
            Assert.Null(rows);
            Assert.True(dcCore.query("SELECT 1 AS one", out IEnumerable<object> ok));
            Assert.Single(ok);
        }

        [Fact]
        public void CheckStoredetalQuantity_SumsLinesOfOneBatch()
        {
            Guid batch;
            using (var cnn = dcCore.Connect())
            {
                batch = cnn.QuerySingle<Guid>("INSERT INTO tb_storedetal(storedetaltypeid, warehouseid, sd_itemid, sd_itemquantity, sd_itemremainingquantity) VALUES (1, @w, @i, 5, 5) RETURNING storedetalid",
                    new { w = Guid.NewGuid(), i = Guid.NewGuid() });
            }
            // One line of 5 against a batch holding 5 fits, so no batch id comes back.
            var fits = new List<tb_billdetal> { new tb_billdetal { billdetalstoredetalid = batch, billdetalitemquantity = 5 } };
            Assert.Empty(tb_storedetal.checkstoredetalquantity(fits));
            var tooMuch = new List<tb_billdetal>
            {
                new tb_billdetal { billdetalstoredetalid = batch, billdetalitemquantity = 3 },
                new tb_billdetal { billdetalstoredetalid = batch, billdetalitemquantity = 3 }
            };
            // Two lines of 3 on the same batch sum to 6, which is more than 5, and the batch id is
            // listed once.
            Assert.Equal(new[] { batch }, tb_storedetal.checkstoredetalquantity(tooMuch));
        }
    }
}
