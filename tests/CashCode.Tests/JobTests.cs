using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CashCode.Tests
{
    // Each test runs in a folder of its own, which holds its port file and Logs/; the tests read
    // the console, so none runs in parallel with another.
    public class JobTests
    {
        private StringWriter console = new StringWriter();

        public JobTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Console.SetOut(console);
        }

        internal static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void cassetteStatusIsPrinted()
        {
            File.WriteAllText("COM7", "");
            var validator = new Validator(7);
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
