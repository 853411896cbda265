/*
 * Server reply that carries one bill acceptor record along with the inherited status code.
 */
namespace CashCode.ApiResponse
{
    class ApiBillAcceptor : Response
    {
        public BillAcceptor data;
    }
}
