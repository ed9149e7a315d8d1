// Stand-in for the e-invoice provider's clinic API (https://einvoice-provider.example/api/clinic-api),
// which can't be reached from here. It serves the three calls Resources/einvoice.cs makes, on
// 127.0.0.1:
//   POST /api/clinic-api/RequestTokenKey  "Authorization: Basic base64(user:password)" -> a token (raw body)
//   POST /api/clinic-api/launch           header access_token, JSON array of invoices -> one result each
//   POST /api/clinic-api/previewInv       header access_token, {"ERPID": "..."} -> [{ERPID, data: Base64 PDF, ...}]
// Issued tokens and received invoices are kept in memory for the life of the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EInvoiceStub
{
    public sealed class EInvoiceServer : IDisposable
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        readonly HttpListener listener = new HttpListener();
        readonly string credential;
        readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        readonly ConcurrentDictionary<string, Invoice> invoices = new ConcurrentDictionary<string, Invoice>();
        int lastInvoiceNo;
        Task loop;

        /// <summary>Base URL to give the program as EinvoiceHost, e.g. http://127.0.0.1:8116.</summary>
        public string BaseUrl { get; }

        /// <param name="port">0 takes a free port.</param>
        public EInvoiceServer(int port, string user, string password)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            credential = user + ":" + password;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            listener.Start();
            loop = Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
            try { loop?.Wait(2000); } catch (AggregateException) { }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { continue; }  // a refused request; the loop ends once the listener is closed
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, Error(ex.Message)); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod != "POST")
            {
                Reply(context, 405, Error("Chỉ nhận POST"));
                return;
            }
            switch (path)
            {
                case "/api/clinic-api/RequestTokenKey":
                    if (!BasicCredentialMatches(request.Headers["Authorization"]))
                    {
                        Reply(context, 401, Error("Sai tài khoản hoặc mật khẩu"));
                        return;
                    }
                    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                    tokens[token] = true;
                    Reply(context, 200, token, "text/plain");
                    return;
                case "/api/clinic-api/launch":
                    if (!TokenIsValid(context)) return;
                    Reply(context, 200, JsonSerializer.Serialize(Launch(body)));
                    return;
                case "/api/clinic-api/previewInv":
                    if (!TokenIsValid(context)) return;
                    string erpid = JsonSerializer.Deserialize<ErpidRequest>(body, Json)?.ERPID;
                    if (erpid == null || !invoices.TryGetValue(erpid, out Invoice kept))
                    {
                        Reply(context, 404, JsonSerializer.Serialize(new[] { new InvoiceDoc { ERPID = erpid, Errors = "Không tìm thấy hóa đơn" } }));
                        return;
                    }
                    var doc = new InvoiceDoc { ERPID = erpid, data = Convert.ToBase64String(Pdf(kept)), invoiceStatus = 1, invoiceType = 1, Errors = "" };
                    Reply(context, 200, JsonSerializer.Serialize(new[] { doc }));
                    return;
                default:
                    Reply(context, 404, Error("Không có đường dẫn này"));
                    return;
            }
        }

        bool BasicCredentialMatches(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())) == credential;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        bool TokenIsValid(HttpListenerContext context)
        {
            string token = context.Request.Headers["access_token"];
            if (token != null && tokens.ContainsKey(token))
                return true;
            Reply(context, 401, Error("Token không hợp lệ"));
            return false;
        }

        /// <summary>Keeps each new invoice under its ERPID and numbers it; an ERPID already kept is refused.</summary>
        List<LaunchResult> Launch(string body)
        {
            var results = new List<LaunchResult>();
            foreach (var invoice in JsonSerializer.Deserialize<List<Invoice>>(body, Json) ?? new List<Invoice>())
            {
                if (string.IsNullOrWhiteSpace(invoice.ERPID))
                {
                    results.Add(new LaunchResult { ERPID = invoice.ERPID, invoiceStatus = "0", invoiceType = "0", Errors = "Thiếu ERPID" });
                    continue;
                }
                if (!invoices.TryAdd(invoice.ERPID, invoice))
                {
                    results.Add(new LaunchResult { ERPID = invoice.ERPID, invoiceNo = invoices[invoice.ERPID].InvoiceNo, invoiceStatus = "0", invoiceType = "0", Errors = "ERPID đã phát hành" });
                    continue;
                }
                invoice.InvoiceNo = Interlocked.Increment(ref lastInvoiceNo).ToString("D7");
                results.Add(new LaunchResult { ERPID = invoice.ERPID, invoiceNo = invoice.InvoiceNo, invoiceStatus = "1", invoiceType = "1", Errors = "" });
            }
            return results;
        }

        // JSON escapes the Vietnamese text, so an error body stays plain ASCII (getToken hands any
        // body on as the token header).
        static string Error(string message) => JsonSerializer.Serialize(new { Errors = message });

        static void Reply(HttpListenerContext context, int status, string body, string contentType = "application/json")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>A one-page PDF of the invoice (Helvetica, so the Vietnamese marks are dropped).</summary>
        static byte[] Pdf(Invoice inv)
        {
            var n = CultureInfo.InvariantCulture;
            var lines = new List<string>
            {
                "HOA DON GIA TRI GIA TANG (ban xem truoc)",
                $"Mau so: {inv.Pattern}   Ky hieu: {inv.Serial}   So: {inv.InvoiceNo}",
                $"ERPID: {inv.ERPID}   Ngay: {inv.ArisingDate ?? DateTime.Today.ToString("dd/MM/yyyy")}",
                $"Nguoi mua: {inv.CusName}   Ma: {inv.CusCode}",
                $"Don vi: {inv.CusCompanyName}   MST: {inv.CusTaxCode}",
                $"Dia chi: {inv.CusAddress}",
                $"Hinh thuc thanh toan: {inv.PaymentMethod}",
                "",
                "STT | Ten hang hoa | DVT | So luong | Don gia | Thanh tien"
            };
            int i = 0;
            foreach (var p in inv.Products ?? new List<Product>())
                lines.Add($"{++i} | {p.Name} | {p.Unit} | {p.Quantity.ToString("0.###", n)} | {p.Price.ToString("N0", n)} | {p.Amount.ToString("N0", n)}");
            lines.Add("");
            lines.Add($"Cong tien hang: {inv.Total.ToString("N0", n)}   Thue GTGT: {inv.VatAmount.ToString("N0", n)}");
            lines.Add($"Tong cong thanh toan: {inv.Amount.ToString("N0", n)}");
            lines.Add($"Nguoi lap: {inv.CreateBy}");

            var content = new StringBuilder("BT /F1 10 Tf 14 TL 50 800 Td\n");
            foreach (var line in lines)
                content.Append('(').Append(PdfText(line)).Append(") Tj T*\n");
            content.Append("ET");

            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int k = 0; k < objects.Length; k++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{k + 1} 0 obj\n{objects[k]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>ASCII only (so string lengths are byte offsets), with PDF string escapes.</summary>
        static string PdfText(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in (text ?? "").Replace('đ', 'd').Replace('Đ', 'D').Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\');
                sb.Append(c < 32 || c > 126 ? '?' : c);
            }
            return sb.ToString();
        }

        class ErpidRequest
        {
            public string ERPID { get; set; }
        }

        // The fields of einvoice.cs's invoiceHDDT that the preview prints.
        class Invoice
        {
            public string ERPID { get; set; }
            public string Serial { get; set; }
            public string Pattern { get; set; }
            public string ArisingDate { get; set; }
            public string CusCode { get; set; }
            public string CusName { get; set; }
            public string CusCompanyName { get; set; }
            public string CusAddress { get; set; }
            public string CusTaxCode { get; set; }
            public string PaymentMethod { get; set; }
            public string CreateBy { get; set; }
            public List<Product> Products { get; set; }
            public decimal Total { get; set; }
            public decimal VatAmount { get; set; }
            public decimal Amount { get; set; }
            public string InvoiceNo;
        }

        class Product
        {
            public string Name { get; set; }
            public string Unit { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Amount { get; set; }
        }

        // Shapes of einvoice.cs's returnHDDT and invoicedoc.
        class LaunchResult
        {
            public string ERPID { get; set; }
            public string invoiceNo { get; set; }
            public string invoiceStatus { get; set; }
            public string invoiceType { get; set; }
            public string Errors { get; set; }
        }

        class InvoiceDoc
        {
            public string ERPID { get; set; }
            public string data { get; set; }
            public int invoiceStatus { get; set; }
            public int invoiceType { get; set; }
            public string Errors { get; set; }
        }
    }
}
