using System;
using System.Runtime.CompilerServices;
using medicine.DataContext;
using Dapper;
using RestSharp;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Npgsql;

namespace medicine.Resources
{
    /// <summary>
    /// Plain carrier with no change notification. Bill and line ids are Guids, as in the tables.
    /// </summary>
    public class billowner
    {
        public Guid billid { get; set; }
        public Guid bill_ownerid { get; set; }
        public Guid billdetalid { get; set; }
        public Guid billdetal_ownerid { get; set; }
    }
}
