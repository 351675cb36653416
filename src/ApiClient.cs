/*
 * Sends HTTP requests to the service and reports each outcome as an ApiContentResult instead of
 * throwing. Every public Get, Delete, Put and Post method passes its arguments to SendAsync.
 * SendAsync appends the instance's QueryStringValues to the URL and has ApiUtils build the signed
 * request. It sends that request with a new HttpClient and sorts the response or exception into
 * Success, Cancelled, Error and StatusCode. QueryStringValues belongs to the instance, so values
 * set for one call are sent again on later calls until changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Setters are internal, so only code in this assembly fills in an outcome.
    /// </summary>
    public class BaseApiResult
    {
        public bool Success { get; internal set; }
        public bool Cancelled { get; internal set; }
        public string Error { get; internal set; }
        public HttpStatusCode StatusCode { get; internal set; }
    }


    public class ApiContentResult : BaseApiResult
    {
        public object Content { get; internal set; }

        /// <summary>
        /// Returns null when Content holds bytes or nothing; ByteArray works the same way for text.
        /// </summary>
        public string StringContent
        {
            get { return Content as string; }
        }

        public byte[] ByteArray
        {
            get { return Content as byte[]; }
        }

    }
    public class ApiResult<T> : BaseApiResult
    {
        public T Data { get; set; }
    }

    public class ApiClient
    {
        public Dictionary<string, string> QueryStringValues { get; set; }

        public ApiClient()
        {
            QueryStringValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// The request message is built before the try block, so an exception from ApiUtils, such
        /// as a malformed URL, reaches the caller instead of becoming an error result.
        /// </summary>
        async Task<ApiContentResult> SendAsync(string keyCode, string baseUrl, object content,
        System.Net.Http.HttpMethod method, CancellationToken cancellationToken, bool binary = false)
        {
            var result = new ApiContentResult();

            using (var handler = new HttpClientHandler())
            {
                using (var client = new HttpClient(handler))
                {
                    // The timeout is ten minutes. HttpClient reports a timeout as a
                    // TaskCanceledException, which the OperationCanceledException handler below
                    // catches, so a timeout is reported as Cancelled.
                    client.Timeout = new TimeSpan(0, 0, 10, 0);

                    var queryString = ApiUtils.PrepareQueryString(QueryStringValues);
                    // The '?' is added only for a non-empty query string, e.g. QueryStringValues
                    // {"id":"5"} turns .../Teams into .../Teams?id=5.
                    var url = $"{baseUrl}{(string.IsNullOrEmpty(queryString) ? string.Empty : ("?" + queryString))}"; 

                    var message = ApiUtils.CreateWebApiRequestMessage(keyCode, url, content, method, binary);
                    
                    try
                    {
                        using (var response = await client.SendAsync(message, cancellationToken).ConfigureAwait(false))
                        {
                            // JPEG responses are kept as raw bytes so text decoding cannot alter
                            // them; any other media type, or none, is read as a string.
                            if (response.Content.Headers.ContentType?.MediaType == "image/jpeg")
                                result.Content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            else
                                result.Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            // The body is read even for a failing status, so a 404 gives Success
                            // false, Error null and the server's reply in Content.
                            result.Success = IsResponseCodeValid(response);
                            result.StatusCode = response.StatusCode;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        result.Cancelled = true;
                        result.Success = false;
                        result.Error = "Request cancelled by the user";
                        // 205 marks a cancelled request, since no response exists to supply a real
                        // status.
                        result.StatusCode = HttpStatusCode.ResetContent;
                    }
                    catch (AggregateException ae)
                    {
                        var strBuilder = new StringBuilder();
                        foreach (var ie in ae.InnerExceptions)
                        {
                            strBuilder.AppendLine(ie.Message);
                        }
                        result.Error = strBuilder.ToString();
                        result.Success = false;
                        result.StatusCode = HttpStatusCode.ServiceUnavailable;
                    }
                    catch (Exception e)
                    {
                        result.Success = false;
                        result.Error = e.Message.Contains("NameResolutionFailure") ? "Check your server address and internet connection" : e.Message;
                        result.StatusCode = HttpStatusCode.ServiceUnavailable;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only six 2xx codes count as success: 200, 201, 202, 203, 204 and 206; 205 and every 3xx,
        /// 4xx and 5xx code yield false.
        /// </summary>
        bool IsResponseCodeValid(HttpResponseMessage response)
        {
            return response.StatusCode == HttpStatusCode.OK ||
            response.StatusCode == HttpStatusCode.Created ||
            response.StatusCode == HttpStatusCode.Accepted ||
            response.StatusCode == HttpStatusCode.NoContent ||
            response.StatusCode == HttpStatusCode.PartialContent ||
            response.StatusCode == HttpStatusCode.NonAuthoritativeInformation;
        }

        public async Task<ApiContentResult> GetAsync(string keyCode, string baseUrl, CancellationToken cancellationToken)
        {
            // No content is passed, so ApiUtils signs and sends its fallback form body.
            var result = await SendAsync(keyCode, baseUrl, null, HttpMethod.Get, cancellationToken).ConfigureAwait(false);
            return result;
        }

        public async Task<ApiContentResult> DeleteAsync(string keyCode, string baseUrl, object content, CancellationToken cancellationToken)
        {
            var result = await SendAsync(keyCode, baseUrl, content, HttpMethod.Delete, cancellationToken).ConfigureAwait(false);
            return result;
        }

        public async Task<ApiContentResult> DeleteAsync(string keyCode, string baseUrl, CancellationToken cancellationToken)
        {
            var result = await DeleteAsync(keyCode, baseUrl, null, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// With binary set, content must be a byte array and the hash covers the query string
        /// instead of the body.
        /// </summary>
        public async Task<ApiContentResult> PutAsync(string keyCode, string baseUrl, object content, CancellationToken cancellationToken, bool binary = false)
        {
            var result = await SendAsync(keyCode, baseUrl, content, HttpMethod.Put, cancellationToken, binary).ConfigureAwait(false);
            return result;
        }

        public async Task<ApiContentResult> PostAsync(string keyCode, string baseUrl, object content, CancellationToken cancellationToken, bool binary = false)
        {
            var result = await SendAsync(keyCode, baseUrl, content, HttpMethod.Post, cancellationToken, binary).ConfigureAwait(false);
            return result;
        }
    }
}
