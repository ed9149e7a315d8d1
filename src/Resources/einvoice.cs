/*
 * Calls an e-invoice web service over HTTP with RestSharp. A caller first gets a token from
 * getToken and passes it to sendHDDT to submit an invoiceHDDT, or to viewHDDT to fetch a rendered
 * invoice by ERPID. The remaining classes are the JSON shapes sent and received, and all three
 * calls share the base address in host.
 */
using Npgsql;
using RestSharp;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;

namespace medicine.Resources
{
    public class einvoice
    {
        /// <summary>
        /// Scheme and host of the e-invoice provider; MainWindow sets it from config.txt
        /// (EinvoiceHost) when that is given.
        /// </summary>
        public static string host = "https://einvoice-provider.example";
        /// <summary>
        /// Sends a Basic authorization header built from the configured GetTokenEinvoice value and
        /// returns the raw response body unparsed.
        /// </summary>
        public static async Task<string> getToken()
        {
            string tkmk = Config.getconfigstring(ConfigItem.GetTokenEinvoice);
            var client = new RestClient();
            var request = new RestRequest(host + "/api/clinic-api/RequestTokenKey", Method.Post);
            request.AddHeader("Authorization", "Basic " + tkmk);
            var response = await client.ExecuteAsync(request);
            return response.Content;
        }
        /// <summary>
        /// Wraps the invoice in a one-element JSON array, passes the token in an access_token
        /// header and returns the raw response body for the caller to parse.
        /// </summary>
        public static async Task<string> sendHDDT(string token, invoiceHDDT invo)
        {
            var client = new RestClient();
            var request = new RestRequest(host + "/api/clinic-api/launch", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("access_token", token);
            request.AddJsonBody(new invoiceHDDT[] { invo });
            var response = await client.ExecuteAsync(request);
            return response.Content;
        }
        /// <summary>
        /// Builds the ERPID body by string concatenation and calls the service synchronously. A
        /// failed call shows the response text in a message box. The first invoicedoc of the
        /// returned JSON array then has its base64 data field decoded into bytes.
        /// </summary>
        public static async Task<byte[]> viewHDDT(string token, string ERPID)
        {
            var client = new RestClient();
            var request = new RestRequest(host + "/api/clinic-api/previewInv", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("access_token", token);
            string body = @"{""ERPID"": """ + ERPID + @"""}";
            request.AddStringBody(body, RestSharp.DataFormat.Json);
            RestResponse response = client.Execute(request);
            if (!response.IsSuccessful) MessageBox.Show(response.Content);
            var data = JsonConvert.DeserializeObject<invoicedoc[]>(response.Content);
            byte[] bytes = Convert.FromBase64String(data.First().data);
            return bytes; 
        }
    }
    public class _ERPID
    {
        public string ERPID { get; set; }
    }
    public class returnHDDT
    {
        public string ERPID { get; set; }
        public string invoiceNo { get; set; }
        public string invoiceStatus { get; set; }
        public string invoiceType { get; set; }
        public string Errors { get; set; }
    }
    /// <summary>
    /// Property names are serialised exactly as written, so renaming any of them changes the JSON
    /// the service receives.
    /// </summary>
    public class invoiceHDDT
    {
        public string ERPID { get; set; }
        public string? Serial { get; set; }
        public string? Pattern { get; set; }
        public string? ArisingDate { get; set; }
        public string? CusCode { get; set; }
        public string? CusName { get; set; }
        public string? CusCompanyName { get; set; }
        public string? CusEmail { get; set; }
        public string? CusAddress { get; set; }
        public string? CusBankNo { get; set; }
        public string? CusBankName { get; set; }
        public string? CusFax { get; set; }
        public string? CusPhone { get; set; }
        public string? CusTaxCode { get; set; }
        public string? SoCCCDan { get; set; }
        public string? PaymentMethod { get; set; }
        public string? SoPT { get; set; }
        public string? MaBA { get; set; }
        public string? CreateBy { get; set; }
        public List<invoicedetal>? Products { get; set; }
        public int VATRate { get; set; }
        public decimal Total { get; set; }
        public decimal VatAmount { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal Amount { get; set; }
        public string? AmountInWords { get; set; }
        public string? Note { get; set; }
    }
    /// <summary>
    /// One response item from the preview call; data carries the document as base64 text.
    /// </summary>
    public class invoicedoc
    {
        public string ERPID { get; set; }
        public string data { get; set; }
        public int invoiceStatus { get; set; }
        public int invoiceType { get; set; }
        public string Errors { get; set; }
    }
    public class invoicedetal
    {
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public int VATRate { get; set; }
        public decimal VATAmount { get; set; }
        public decimal Total { get; set; }
        public decimal Amount { get; set; }
    }
}
