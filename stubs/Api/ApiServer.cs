// Stand-in for the server at http://api, which is not on these machines: it holds one bill acceptor
// and the bills reported to it. A line typed on its console sets the acceptor's status (2 on, 1 off).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Api
{
    public class ApiServer
    {
        public string name = "CashCode";
        public int com = 3;
        public volatile int status = 1;
        public List<int> bills = new List<int>();

        public static void Main(string[] args)
        {
            var server = new ApiServer();
            int i = Array.IndexOf(args, "--com");
            if (i >= 0) server.com = int.Parse(args[i + 1]);
            // Ctrl+C stops the server; the end of the console's input does not.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (int.TryParse(line, out int s)) server.status = s;
                }
            }) { IsBackground = true }.Start();
            server.start(args).WaitForShutdown();
        }

        public WebApplication start(params string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5000");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            app.MapGet("/bill-acceptor/view", (string fields) =>
            {
                var data = new Dictionary<string, object> { ["name"] = name, ["com"] = com, ["status"] = status };
                if (fields != null) data = data.Where(f => fields.Split(',').Contains(f.Key)).ToDictionary();
                return new { status = 200, data };
            });
            app.MapGet("/bills/insert", (int value) =>
            {
                lock (bills) bills.Add(value);
                Console.WriteLine(value);
                return new { status = 200 };
            });
            app.Start();
            return app;
        }
    }
}
