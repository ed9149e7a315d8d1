using System;
using medicine.DataContext;
using Npgsql;
using Xunit;

namespace medicine.Tests
{
    /// <summary>
    /// Points dcCore at the test database that .ci/run starts (MEDICINE_TEST_DB), as MainWindow
    /// does at start with config.txt.
    /// </summary>
    public class DatabaseFixture
    {
        public static readonly string ConnectString = Environment.GetEnvironmentVariable("MEDICINE_TEST_DB")
            ?? "Host=127.0.0.1;Port=55432;Database=medicine;User Id=postgres;Password=";

        public DatabaseFixture()
        {
            dcCore.connectString = ConnectString + ";Pooling=false";
            if (dcCore.connectDB == null)
            {
                dcCore.connectDB = new NpgsqlConnection(ConnectString);
                dcCore.connectDB.Open();
            }
        }
    }

    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
