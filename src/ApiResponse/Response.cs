/*
 * Base of every server reply; status stays 0 unless the JSON sets it.
 */
namespace CashCode.ApiResponse
{
    class Response
    {
        public int status = 0;
    }
}
