/*
 * Acceptor record from the server; Validator reads com as a port number and status as 1 or 2.
 */
namespace CashCode
{
    class BillAcceptor
    {
        public string name;
        public int com;
        public int status;
    }
}
