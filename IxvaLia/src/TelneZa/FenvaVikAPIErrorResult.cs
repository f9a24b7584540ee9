using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// Answers with the response a FenvaVikAPIException carries (status code and JSON message).
    /// </summary>
    public class FenvaVikAPIErrorResult : IHttpActionResult
    {
        private readonly FenvaVikAPIException _exception;

        public FenvaVikAPIErrorResult(FenvaVikAPIException exception)
        {
            _exception = exception;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(_exception.Response);
        }
    }
}
