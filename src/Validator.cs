/*
 * Drives a CashCode bill validator on a serial port according to what the server asks. A timer
 * calls getStatusServer every 500 ms: a server status of 2 turns acceptance on through enabled, 1
 * turns it off through disabled, and enabledStatus keeps either from repeating. BillReceived logs
 * each bill and reports it to the server, and one lock keeps a bill report and a status poll from
 * running together.
 */
using CashCode.ApiResponse;
using CashCode.Net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading;

namespace CashCode
{
    class Validator
    {
        public CashCodeBillValidator validator;
        private Log log;

        /// <summary>
        /// Tracks whether acceptance was switched on, so a poll acts only when the server's status
        /// differs from it.
        /// </summary>
        private bool enabledStatus = false;
        private Object locker = new Object();
        /// <summary>
        /// Acceptance starts switched off, so bills are taken only after the server asks. Failures
        /// here are only printed, so the object can exist with a device that never connected.
        /// </summary>
        public Validator(int comPort)
        {
            try
            {
                // A port number of 3 gives the port name COM3, opened at 9600 baud.
                this.validator = new CashCodeBillValidator("COM" + comPort, 9600);

                this.validator.BillReceived += BillReceived;
                this.validator.BillStacking += BillStacking;
                this.validator.BillCassetteStatusEvent += BillCassetteStatusEvent;

                this.validator.ConnectBillValidator();
                this.validator.StartListening();
                this.validator.DisableBillValidator();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void BillReceived(object Sender, BillReceivedEventArgs e)
        {
            Console.WriteLine("Купюра получена");
            log.WriteLine("Получение купюры: " + e.Value.ToString());
            // Only positive values are reported to the server, and each is tried again until the
            // server takes it.
            bool reported = e.Value <= 0;
            while (!reported) {

                // Shares the lock with getStatusServer so reporting a bill and polling the status
                // never run together; it is let go between tries, so the poll goes on while the
                // bill waits for the server.
                lock (locker)
                {
                    var client = new RestClient("http://api");
                    var request = new RestRequest("bills/insert");
                    request.AddParameter("value", e.Value);
                    IRestResponse response = client.Execute(request);
                    reported = response.IsSuccessful;
                }
                if (!reported) Thread.Sleep(500);
            }
        }

        private void BillStacking(object Sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine("Купюра в стеке");
        }

        private void BillCassetteStatusEvent(object Sender, BillCassetteEventArgs e)
        {
            Console.WriteLine(e.Status.ToString());
        }

        public void enabled()
        {
            // Each call starts a new log file named by the current time. When the device is not
            // connected, enabledStatus stays false, so a status of 2 repeats this on every poll.
            log = new Log();
            if (this.validator.IsConnected)
            {
                enabledStatus = true;
                this.validator.StartListening();
                this.validator.EnableBillValidator();
                log.WriteLine("Включен");
            }
        }
        public void disabled()
        {

            enabledStatus = false;
            this.validator.DisableBillValidator();
            this.validator.StopListening();
            log.WriteLine("Выключен");
        }

        public void getStatusServer(Object sender)
        {
            // Timer callbacks run on pool threads and can overlap when a request takes longer than
            // 500 ms; the lock makes them run one after another.
            lock (locker)
            {
                var client = new RestClient("http://api");
                var request = new RestRequest("bill-acceptor/view");
                IRestResponse response = client.Execute(request);

                try
                {

                    ApiBillAcceptor r = JsonConvert.DeserializeObject<ApiBillAcceptor>(response.Content);
                    if (r.status == 200)
                    {
                        // Status values other than 1 and 2 leave the acceptor as it is.
                        if (r.data.status == 2 && !enabledStatus) enabled();
                        else if (r.data.status == 1 && enabledStatus) disabled();
                        Console.Clear();
                        Console.WriteLine(enabledStatus ? "enabled" : "disabled");
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("Проблемы с сервером!");
                }
            }
        }

        /// <summary>
        /// Releases the device wrapper when the object is collected; the field is null if its
        /// constructor threw.
        /// </summary>
        ~Validator()
        {
            if (this.validator != null) this.validator.Dispose();
        }
    }
}
