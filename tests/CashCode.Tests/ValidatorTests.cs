using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CashCode.Tests
{
    // Each test runs in a folder of its own, which holds its port file and Logs/; the tests read
    // the console, so none runs in parallel with another.
    public class ValidatorTests
    {
        private StringWriter console = new StringWriter();

        public ValidatorTests()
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
    }
}
