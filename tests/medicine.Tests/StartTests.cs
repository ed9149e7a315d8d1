/*
 * Checks start-up data against the seeded test database: the admin login filling the static
 * Account, warehouse visibility by user, and reading tb_config rows by ConfigItem. Account and
 * Config are static, so each test restores what it changed in a finally block, and the warehouse
 * test also deletes the rows it inserted.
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
    [Collection("db")]
    public class StartTests
    {
        public StartTests(DatabaseFixture db) { }

        [Fact]
        public void Login_TakesTheStartUserOnlyWithItsPassword()
        {
            // A wrong password and an unknown user code both give null; only admin/admin logs in.
            Assert.Null(tb_user.login(new tb_user { usercode = "admin", userpassword = "sai" }));
            Assert.Null(tb_user.login(new tb_user { usercode = "khongco", userpassword = "admin" }));
            var user = tb_user.login(new tb_user { usercode = "admin", userpassword = "admin" });
            try
            {
                Account.setAccount(user);
                Assert.NotEqual(Guid.Empty, Account.accountid);
                Assert.Equal(1, Account.accounttype);
                Assert.Equal("admin", Account.accountCode);
            }
            finally
            {
                // Resets Account to an empty user so later tests don't run as admin.
                Account.setAccount(new tb_user());
            }
        }

        [Fact]
        public void WarehousePicker_ShowsOpenWarehousesAndThoseListingTheUser()
        {
            Guid me = Guid.NewGuid(), other = Guid.NewGuid();
            using (var cnn = dcCore.Connect())
            {
                // MINE lists this user, OTHER lists another user, and NULL has no userids. The
                // test expects NULL and the seeded KHO1 to be shown to everyone.
                cnn.Execute("INSERT INTO tb_warehouse(warehousecode, warehousename, userids) VALUES ('MINE', 'Kho riêng', @u), ('OTHER', 'Kho khác', @o), ('NULL', 'Kho chung', NULL)",
                    new { u = new[] { me }, o = new[] { other } });
            }
            try
            {
                Account.accountid = me;
                var codes = tb_warehouse.getwarehouse().Select(x => x.warehousecode).ToList();
                Assert.Contains("KHO1", codes);
                Assert.Contains("MINE", codes);
                Assert.Contains("NULL", codes);
                Assert.DoesNotContain("OTHER", codes);
            }
            finally
            {
                Account.accountid = Guid.Empty;
                using var cnn = dcCore.Connect();
                // Removes the rows by code so a rerun can insert them again.
                cnn.Execute("DELETE FROM tb_warehouse WHERE warehousecode IN ('MINE', 'OTHER', 'NULL')");
            }
        }

        [Fact]
        public void Config_ReadsTheStartRowsByConfigItem()
        {
            var saved = Config.configs;
            try
            {
                Config.configs = null;
                // With no rows loaded, the lookup gives −2.
                Assert.Equal(-2, Config.getconfignumber(ConfigItem.GetContractOnly));
                // The rows Config.init loads, by the same statement.
                dcCore.query("SELECT * FROM tb_config ORDER BY configid ASC", out IEnumerable<tb_config> rows);
                Config.configs = rows.ToList();
                Assert.Equal(0, Config.getconfignumber(ConfigItem.GetContractOnly));
                Assert.Equal("", Config.getconfigstring(ConfigItem.GetCopyright));
                Assert.Equal(Guid.Empty, Config.getConfigUUID(ConfigItem.SupperAdminAccount));
                // With the configindex 9 row removed, the lookup gives −1, so GetContractOnly is
                // read from the row with configindex 9.
                Config.configs = rows.Where(x => x.configindex != 9).ToList();
                Assert.Equal(-1, Config.getconfignumber(ConfigItem.GetContractOnly));
            }
            finally
            {
                Config.configs = saved;
            }
        }
    }
}
