using Api;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CashCode.Tests
{
    // The stand-in for the server at http://api, started once in the test process; requests made
    // here reach it through the proxy set below, as http_proxy sends the program's.
    static class Server
    {
        public static ApiServer api = new ApiServer();
        public static string url = api.start("--urls", "http://127.0.0.1:0").Urls.First();
        // A port that nothing listens on.
        public static string down = "http://127.0.0.1:1";

        static Server()
        {
            WebRequest.DefaultWebProxy = new WebProxy(url);
        }

        public static int[] bills()
        {
            lock (api.bills) return api.bills.ToArray();
        }
    }

    // Each test runs in a folder of its own, which holds its port file and Logs/; the tests read
    // the console, so none runs in parallel with another.
    public class JobTests
    {
        private StringWriter console = new StringWriter();

        public JobTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Console.SetOut(console);
            lock (Server.api.bills) Server.api.bills.Clear();
        }

        private static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        // A Validator on a port file of this test's own.
        private static Validator validatorOn(int com)
        {
            File.WriteAllText("COM" + com, "");
            return new Validator(com);
        }

        // The lines of the log files in this test's folder, without their time stamps.
        private static string[] logLines()
        {
            return Directory.GetFiles("Logs", "*.txt", SearchOption.AllDirectories).SelectMany(File.ReadAllLines).Select(l => l.Substring(9)).ToArray();
        }

        // The built program, run in this test's folder as its users run it, its requests sent
        // through the given proxy.
        private static Process run(string proxy)
        {
            var start = new ProcessStartInfo("dotnet", typeof(Validator).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["http_proxy"] = proxy;
            return Process.Start(start);
        }

        [Fact]
        public void programOpensThePortTheServerNamesAndTakesBills()
        {
            Server.api.com = 6;
            Server.api.status = 2;
            File.WriteAllText("COM6", "");
            Process program = run(Server.url);
            try
            {
                waitFor(() => Directory.Exists("Logs") && logLines().Contains("Включен"));
                File.AppendAllText("COM6", "500\n");
                waitFor(() => Server.bills().Contains(500));
            }
            finally
            {
                program.StandardInput.Close();
            }
            Assert.True(program.WaitForExit(10000));
        }

        [Fact]
        public void programWithTheServerDownPrintsTheProblem()
        {
            Process program = run(Server.down);
            program.StandardInput.Close();
            Assert.Contains("Проблемы с сервером!", program.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void acceptorFollowsTheServerOncePerChange()
        {
            var validator = validatorOn(8);
            Server.api.status = 2;
            validator.getStatusServer(null);
            validator.getStatusServer(null);
            Assert.EndsWith("enabled", console.ToString().TrimEnd());
            WebRequest.DefaultWebProxy = new WebProxy(Server.down);
            validator.getStatusServer(null);
            WebRequest.DefaultWebProxy = new WebProxy(Server.url);
            Assert.EndsWith("Проблемы с сервером!", console.ToString().TrimEnd());
            validator.getStatusServer(null);
            Server.api.status = 1;
            validator.getStatusServer(null);
            validator.getStatusServer(null);
            Assert.EndsWith("disabled", console.ToString().TrimEnd());
            Assert.Equal(new[] { "Включен", "Выключен" }, logLines());
        }

        [Fact]
        public void acceptorNotYetConnectedIsNotShownEnabledAndIsEnabledOnceConnected()
        {
            var validator = new Validator(5);
            Server.api.status = 2;
            validator.getStatusServer(null);
            Assert.EndsWith("disabled", console.ToString().TrimEnd());
            File.WriteAllText("COM5", "");
            validator.validator.ConnectBillValidator();
            validator.getStatusServer(null);
            Assert.EndsWith("enabled", console.ToString().TrimEnd());
            Assert.Equal(new[] { "Включен" }, logLines());
        }

        [Fact]
        public void billIsReportedAndLoggedRefusedOneOnlyLogged()
        {
            var validator = validatorOn(9);
            Server.api.status = 2;
            validator.getStatusServer(null);
            // The server is down when the bill comes, and takes it once it is back.
            WebRequest.DefaultWebProxy = new WebProxy(Server.down);
            File.AppendAllText("COM9", "0\n500\n");
            waitFor(() => logLines().Length == 3);
            WebRequest.DefaultWebProxy = new WebProxy(Server.url);
            waitFor(() => Server.bills().Length > 0);
            Assert.Equal(new[] { 500 }, Server.bills());
            Assert.Equal(new[] { "Включен", "Получение купюры: 0", "Получение купюры: 500" }, logLines());
            Assert.Contains("Купюра в стеке\nКупюра получена", console.ToString());
        }

        [Fact]
        public void cassetteStatusIsPrinted()
        {
            var validator = validatorOn(7);
            File.AppendAllText("COM7", "removed\n");
            waitFor(() => console.ToString().Contains("Removed"));
        }

        [Fact]
        public void logFileIsNamedAndStampedByTheTwentyFourHourClock()
        {
            while (DateTime.Now.Millisecond > 500) Thread.Sleep(10);
            DateTime made = DateTime.Now;
            Log.install();
            new Log().WriteLine("Включен");
            string path = Path.Combine("Logs", made.ToString("yyyy"), made.ToString("MMMM"), made.ToString("dd"), made.ToString("HH-mm-ss") + ".txt");
            Assert.Equal(made.ToString("HH:mm:ss") + " Включен", File.ReadAllText(path).TrimEnd());
        }
    }
}
