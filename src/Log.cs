using System;
using System.IO;

namespace CashCode
{
    /// <summary>
    /// Each instance owns one file under Logs\year\month\day, named by the time it was created.
    /// </summary>
    class Log
    {
        private static string dirPath = "Logs";
        private static Object locker = new Object();

        public string path;
        public System.IO.StreamWriter writer;
        /// <summary>
        /// Must run before a log is written; the constructor only creates subfolders beneath this
        /// one.
        /// </summary>
        public static void install()
        {
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
        }

        public Log()
        {
            DateTime dt = DateTime.Now;

            string year = dt.ToString("yyyy");
            path = Path.Combine(dirPath, year);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            string month = dt.ToString("MMMM");
            path = Path.Combine(path, month);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            string date = dt.ToString("dd");
            path = Path.Combine(path, date);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            string time = dt.ToString("HH-mm-ss");
            path = Path.Combine(path, time + ".txt");
        }

        public void WriteLine(string msg)
        {
            DateTime now = DateTime.Now;
            // The file is opened and closed per line, so each message is flushed at once and the
            // file is not held open between writes.
            // The lock keeps a bill's line and a poll's line from opening the file at once.
            lock (locker)
            {
                this.writer = new StreamWriter(path, true);
                this.writer.WriteLine(now.ToString("HH:mm:ss") + " " + msg);
                this.writer.Close();
            }
        }
    }
}
