/*
 * Wraps one RestSharp client and turns any reply other than HTTP 200 into an exception. The
 * constructor sets the base address and default headers once, and the blocking and task-based
 * calls share that client. On a failed reply the call raises the error RestSharp recorded or, if
 * none, a WebException built from the status code and description.
 */
using System.Net;
using System.Threading.Tasks;
using RestSharp;

namespace AppFramework.Api.Restful
{
    using System.Collections.Generic;

    public class RestApi
    {
        private readonly RestClient _client;

        public RestApi(string baseUrl = null, Dictionary<string, string> defaultHeader = null)
        {
            // A null or empty base URL gives a client with no base address.
            _client = string.IsNullOrEmpty(baseUrl) ? new RestClient() : new RestClient(baseUrl);
            if (defaultHeader == null)
            {
                return;
            }
            AddDefaultHeaders(defaultHeader);
        }

        public virtual IRestResponse CallApi(IRestRequest request)
        {
            var response = _client.Execute(request);

            // Only 200 counts as success, so a 201 or 204 reply also throws here.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Example: a 404 with no recorded ErrorException throws WebException "404 Not
                // Found".
                throw response.ErrorException ?? new WebException($"{(int)response.StatusCode} {response.StatusDescription}");
            }

            return response;
        }

        public virtual Task<IRestResponse> CallApiAsync(IRestRequest request)
        {
            // The TaskCompletionSource turns RestSharp's callback into a Task; the callback
            // completes it once, with either the response or the exception.
            var tcs = new TaskCompletionSource<IRestResponse>();
            _client.ExecuteAsync(request, response =>
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    tcs.SetException(response.ErrorException ?? new WebException($"{(int)response.StatusCode} {response.StatusDescription}"));
                else
                    tcs.SetResult(response);
            });
            return tcs.Task;
        }

        private void AddDefaultHeaders(IEnumerable<KeyValuePair<string, string>> addHeaders)
        {
            foreach (var header in addHeaders)
            {
                _client.AddDefaultHeader(header.Key, header.Value);
            }
        }
    }
}
