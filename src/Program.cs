/*
 * Starts the program: fetches the acceptor's COM port number from the server, builds a Validator
 * on that port and polls the server on a timer. Main then blocks on console input so the process
 * stays up.
 */
using RestSharp;
using System;
using System.IO.Ports;
using System.Threading;
using CashCode.ApiResponse;
using Newtonsoft.Json;


namespace CashCode
{
    class Program
    {
        private static Validator validator;
        /// <summary>
        /// Kept in a static field so the timer stays referenced and keeps firing while Main waits.
        /// </summary>
        private static Timer t;

        static void Main(string[] args)
        {
            createValidator();
            Log.install();
            Console.ReadLine();
        }

        private static void createValidator()
        {
            var client = new RestClient("http://api");
            var request = new RestRequest("bill-acceptor/view");
            request.AddParameter("fields", "com");
            IRestResponse response = client.Execute(request);
            try
            {
                ApiBillAcceptor r = JsonConvert.DeserializeObject<ApiBillAcceptor>(response.Content);

                // Any other status does nothing and is not retried; an empty or unreadable reply
                // throws and ends up in the catch below.
                if (r.status == 200)
                {
                    validator = new Validator(r.data.com);
                    t = new Timer(validator.getStatusServer, null, 0, 500);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Проблемы с сервером!");
            }
        }
    }
}
