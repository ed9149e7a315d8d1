/*
 * Sets up state for the partial view model: a list of table names, two PostgreSQL connection
 * strings in Npgsql key=value form, and one dictionary field per listed table, each keyed by an
 * integer id.
 */
using medicine.MVVM.Model;
using System;
using Dapper;
using Npgsql;
using Spire.Doc.Fields;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
namespace medicine.MVVM.View
{
    public partial class UCMoveDBVM : ModelBase
    {
        public UCMoveDBVM()
        {
            // The names follow the same order as the per-table dictionary fields declared below.
            StringArray = new string[]
            {
                "Item",
                "User",
                "Agentgroup",
                "Supplier",
                "Warehouse",
                "Storedetal",
                "Contract",
                "Contractdata",
                "Tender",
                "Bill",
                "Billdetal",
                "Prescription",
                "Prescriptiondetal"
            };
            // Source database, read through the From string.
            ConnectStringFrom = "Host=192.168.0.68;Port=5432;Database=banthuoc;User Id=postgres;Password=<PASSWORD>";
            // Target database, a different host, port and database name from the source.
            ConnectStringTo = "Host=localhost;Port=5433;Database=banuuid;User Id=postgres;Password=<PASSWORD>";
        }
        /// <summary>
        /// Maps an integer id to a Guid; most per-table fields follow this shape.
        /// </summary>
        public Dictionary<int, Guid> dicItem = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicUser = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicAgentgroup = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicSupplier = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicWarehouse = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicStoredetal = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicContract = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicContractdata = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicTender = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> dicBill = new Dictionary<int, Guid>();
        /// <summary>
        /// Reversed shape: a Guid key with an integer value.
        /// </summary>
        public Dictionary<Guid, int> dicBillTypeID = new Dictionary<Guid, int>();
        public Dictionary<int, Guid> dicBilldetal = new Dictionary<int, Guid>();
        /// <summary>
        /// Unlike the Guid maps, this one and the next pair an integer with another integer.
        /// </summary>
        public Dictionary<int, int> dicPrescription = new Dictionary<int, int>();
        public Dictionary<int, int> dicPrescriptiondetal = new Dictionary<int, int>();
    }
}
