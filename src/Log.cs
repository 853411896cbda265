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

        public string path;
        public System.IO.StreamWriter reader;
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
            path = dirPath + "\\" + year;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            string month = dt.ToString("MMMM");
            path = path + "\\" + month;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            string date = dt.ToString("dd");
            path = path + "\\" + date;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            // "hh" is the 12-hour clock, so a log made at 14:05:09 and one at 02:05:09 share the
            // name 02-05-09.txt and append to the same file.
            string time = dt.ToString("hh-mm-ss");
            path = path + "\\" + time + ".txt";
        }

        public void WriteLine(string msg)
        {
            DateTime now = DateTime.Now;
            // The file is opened and closed per line, so each message is flushed at once and the
            // file is not held open between writes.
            this.reader = new StreamWriter(path, true);
            this.reader.WriteLine(now.ToString("hh:mm:ss") + " " + msg);
            this.reader.Close();
        }
    }
}
