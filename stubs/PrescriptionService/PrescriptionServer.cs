// Stand-in for the prescription service at ApiHost (config.txt) that the sale tab reads
// prescriptions from (MVVM/ViewModel/BanThuocViewModel.cs, GetBillEHCExec, through
// Resources/Api115.cs). Plain HTTP on 127.0.0.1, only the two calls the program makes:
//   GET /donthuoc?donthuocid=N  -> JSON array of the prescriptions N (Resources/prescriptionobject.cs)
//   GET /duoc/v2/thuoc?id=N     -> JSON array of the medicine lines of prescription N (Resources/donEHC.cs)
// The answers come from a JSON data file, read again on every request:
//   { "donthuoc": [ { "donthuocid": N, <prescriptionobject fields>, "medicines": [ ... ] } ],
//     "thuoc":    [ { "id": N, <donEHC fields shared by the lines>, "lines": [ { <donEHC fields> } ] } ] }
// A "thuoc" entry is answered as one donEHC per line: the shared fields with the line's own.
// An unknown id gives an empty array.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PrescriptionService
{
    public sealed class PrescriptionServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;

        private PrescriptionServer(int port, string dataFile)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>Starts serving dataFile on 127.0.0.1:port; Dispose stops it.</summary>
        public static PrescriptionServer Start(int port, string dataFile)
        {
            var server = new PrescriptionServer(port, dataFile);
            server.listener.Start();
            server.listener.BeginGetContext(server.OnRequest, null);
            return server;
        }

        public void Dispose() => listener.Close();

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            int status = 200;
            string body;
            try
            {
                body = Answer(ctx.Request.Url.AbsolutePath, ctx.Request.QueryString, ref status);
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private string Answer(string path, System.Collections.Specialized.NameValueCollection query, ref int status)
        {
            string key = path.TrimEnd('/') switch
            {
                "/donthuoc" => "donthuocid",
                "/duoc/v2/thuoc" => "id",
                _ => null
            };
            if (key == null)
            {
                status = 404;
                return "Không có " + path;
            }
            if (!int.TryParse(query[key], out int id))
            {
                status = 400;
                return $"Thiếu {key} (số nguyên)";
            }
            JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
            var result = new JsonArray();
            if (key == "donthuocid")
            {
                foreach (var p in Entries(data, "donthuoc", "donthuocid", id))
                    result.Add(p.DeepClone());
            }
            else
            {
                foreach (var p in Entries(data, "thuoc", "id", id))
                {
                    foreach (var line in p["lines"]?.AsArray() ?? new JsonArray())
                    {
                        var row = new JsonObject();
                        foreach (var f in p.AsObject().Where(f => f.Key != "id" && f.Key != "lines"))
                            row[f.Key] = f.Value?.DeepClone();
                        foreach (var f in line.AsObject())
                            row[f.Key] = f.Value?.DeepClone();
                        result.Add(row);
                    }
                }
            }
            return result.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        private static System.Collections.Generic.IEnumerable<JsonNode> Entries(JsonNode data, string list, string idField, int id)
        {
            return (data[list]?.AsArray() ?? new JsonArray()).Where(p => p?[idField]?.GetValue<int>() == id);
        }
    }

    public static class Program
    {
        /// <summary>dotnet run --project stubs/PrescriptionService -- [port] [data file]; Ctrl+C stops it.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8115;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample.json");
            var stop = new System.Threading.ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (PrescriptionServer.Start(port, file))
            {
                Console.WriteLine($"Prescription service on http://127.0.0.1:{port}/ from {Path.GetFullPath(file)}");
                stop.Wait();
            }
        }
    }
}
