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
    /// Plain carrier with no change notification. Bill ids are int here while line ids are long.
    /// </summary>
    public class billowner
    {
        public int billid { get; set; }
        public int bill_ownerid { get; set; }
        public long billdetalid { get; set; }
        public long billdetal_ownerid { get; set; }
    }
}
