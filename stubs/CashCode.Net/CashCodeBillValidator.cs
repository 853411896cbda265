// Stand-in for the CashCode bill acceptor's driver and the acceptor behind it: there is no acceptor
// and no serial port here. The port is a plain text file named as the port (COM3) in the working
// folder; each line appended to it is what the acceptor sends: a bill's value, 0 for a bill the
// acceptor refused, "removed" or "inplace" for the cassette.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace CashCode.Net
{
    public enum BillCassetteStatus
    {
        Inplace,
        Removed
    }

    public class BillReceivedEventArgs : EventArgs
    {
        public int Value;
    }

    public class BillCassetteEventArgs : EventArgs
    {
        public BillCassetteStatus Status;
    }

    public class CashCodeBillValidator : IDisposable
    {
        public event EventHandler<BillReceivedEventArgs> BillReceived;
        public event EventHandler<CancelEventArgs> BillStacking;
        public event EventHandler<BillCassetteEventArgs> BillCassetteStatusEvent;

        public bool IsConnected;

        private string portName;
        private volatile bool listening;
        private volatile bool enabled;
        private volatile bool disposed;

        public CashCodeBillValidator(string portName, int baudRate)
        {
            this.portName = portName;
        }

        public void ConnectBillValidator()
        {
            if (!File.Exists(this.portName)) throw new IOException("Порт " + this.portName + " не найден");
            var port = new FileStream(this.portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            port.Seek(0, SeekOrigin.End);
            this.IsConnected = true;
            // A background thread, so that it does not keep the process alive once Main returns.
            new Thread(() => listen(new StreamReader(port))) { IsBackground = true }.Start();
        }

        // These only set flags: they are called under the caller's lock while an event handler on
        // the listening thread may be waiting for it.
        public void StartListening() { this.listening = true; }
        public void StopListening() { this.listening = false; }
        public void EnableBillValidator() { this.enabled = true; }
        public void DisableBillValidator() { this.enabled = false; }
        public void Dispose() { this.disposed = true; }

        private void listen(StreamReader port)
        {
            using (port)
            {
                while (!this.disposed)
                {
                    string line = port.ReadLine();
                    if (line == null) Thread.Sleep(100);
                    else if (this.listening) handle(line.Trim());
                }
            }
        }

        private void handle(string line)
        {
            int value;
            BillCassetteStatus status;
            if (int.TryParse(line, out value))
            {
                // A disabled acceptor returns every bill.
                if (!this.enabled || value < 0) return;
                if (value > 0)
                {
                    var stacking = new CancelEventArgs();
                    BillStacking?.Invoke(this, stacking);
                    if (stacking.Cancel) return;
                }
                BillReceived?.Invoke(this, new BillReceivedEventArgs { Value = value });
            }
            else if (Enum.TryParse(line, true, out status))
            {
                BillCassetteStatusEvent?.Invoke(this, new BillCassetteEventArgs { Status = status });
            }
        }
    }
}
