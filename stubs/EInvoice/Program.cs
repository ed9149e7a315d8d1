// Runs the e-invoice provider stand-in (EInvoiceServer) until Ctrl+C:
//   dotnet run --project stubs/EInvoice -- --port 8116 --user USER --password PASS
// The program's tb_config row 6 (GetTokenEinvoice) then holds base64("USER:PASS"), and config.txt
// has "EinvoiceHost":"http://127.0.0.1:8116".
using System;
using System.Threading;

namespace EInvoiceStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8116;
            string user = "", password = "";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return;
                }
            }
            using var server = new EInvoiceServer(port, user, password);
            server.Start();
            Console.WriteLine("e-invoice stand-in on " + server.BaseUrl);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
