// Stand-in for the DocuSign eSignature REST API and OAuth service, written for this project's tests and examples.
using System;
using System.IO;
using System.Threading;

namespace DocuSignStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string port = null, key = null, user = null, pem = null, listener = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                string v = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = v; break;
                    case "--integration-key": key = v; break;
                    case "--user-id": user = v; break;
                    case "--public-key": pem = v; break;
                    case "--connect-listener": listener = v; break;
                    default: return Usage("unknown option " + args[i]);
                }
            }
            int p;
            if (!int.TryParse(port, out p) || key == null || user == null || pem == null)
            {
                return Usage("--port, --integration-key, --user-id and --public-key are required");
            }
            var server = new StandInServer(p, key, user, File.ReadAllText(pem), listener);
            server.Start();
            Console.WriteLine("DocuSign stand-in listening on " + server.BaseAddress + "/");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Stop();
            return 0;
        }

        private static int Usage(string error)
        {
            Console.Error.WriteLine(error);
            Console.Error.WriteLine("usage: DocuSign.StandIn --port N --integration-key KEY --user-id USER --public-key public.pem [--connect-listener URL]");
            return 2;
        }
    }
}
