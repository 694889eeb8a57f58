using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.WebApiService
{
    /// <summary>
    /// A message handler that cancels a request taking longer than DefaultTimeout and reports it
    /// as a TimeoutException; a cancellation by the caller stays an OperationCanceledException.
    /// </summary>
    public class TimeoutHandler : DelegatingHandler
    {
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(DefaultTimeout);
                try
                {
                    return await base.SendAsync(request, cts.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException($"The request to {request.RequestUri} timed out after {DefaultTimeout.TotalSeconds} s.");
                }
            }
        }
    }
}
