// Stand-in for the app's web service (the real one can't be had).
// Command line: --urls http://127.0.0.1:5080 --data /some/dir/data.json
// (--data defaults to env var GALTARO_SERVICE_DATA, else service-data/data.json under the
// current directory.)
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace GaltaRo.Service
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            string data = Environment.GetEnvironmentVariable("GALTARO_SERVICE_DATA");
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(Directory.GetCurrentDirectory(), "service-data", "data.json");

            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i], value = null;
                int eq = name.IndexOf('=');
                if (eq > 0)
                {
                    value = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }
                else if (i + 1 < args.Length)
                {
                    value = args[++i];
                }

                if (name == "--urls" && value != null)
                    url = value;
                else if (name == "--data" && value != null)
                    data = value;
                else
                {
                    Console.Error.WriteLine("Usage: --urls http://127.0.0.1:5080 --data path/to/data.json");
                    Environment.Exit(2);
                }
            }

            var app = ServiceApp.Start(url, data);
            Console.WriteLine($"Service stand-in listening on {url}, data {Path.GetFullPath(data)}");
            app.WaitForShutdown();
        }
    }
}
