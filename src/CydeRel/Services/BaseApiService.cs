/*
 * Wraps HTTP JSON calls to one service base URL. Subclasses call Get, Post or Put with a relative
 * path, and all three go through CallApi. CallApi builds a request without keep-alive, writes any
 * body as JSON, awaits the response and deserializes a success body into T. Failures while
 * sending, and non-success statuses, are logged and raised as ApiException. The base URL is fixed
 * at construction from the configuration.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CydeRel.Services
{
    public class BaseApiService
    {
        private const string MethodGet = "GET";
        private const string MethodPost = "POST";
        private const string MethodPut = "PUT";
        /// <summary>
        /// User-facing message for every ApiException built here except the JSON-mismatch one; the
        /// technical detail goes into ApiDetails instead.
        /// </summary>
        private const string ApiMessageGeneric = "An unexpected error occurred within the Data-Manager service.";

        public string BaseUrl { get; private set; }                         //api url

        public BaseApiService(IHttpServiceConfiguration configuration)
        {
            BaseUrl = configuration.ServiceBaseUrl.TrimEnd('/');
        }

        #region --> HTTP Methods
        /// <summary>
        /// Sends no body, so CallApi sets ContentLength to 0.
        /// </summary>
        protected async Task<T> Get<T>(string url) where T : new()
        {
            return await CallApi<T>(url, MethodGet, null);
        }

        /// <summary>
        /// data is serialized with Json.NET defaults; passing null sends an empty body, just as Get
        /// does.
        /// </summary>
        protected async Task<T> Post<T>(string url, object data) where T : new()
        {
            return await CallApi<T>(url, MethodPost, data);
        }

        protected async Task<T> Put<T>(string url, object data) where T : new()
        {
            return await CallApi<T>(url, MethodPut, data);
        }

        public string GetLocalIPAddresses()
        {
            var localIPs = "";
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily==System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIPs = localIPs + "-" + ip + " (" + ip.AddressFamily + ")-";
                }
            }
            return localIPs;
        }

        private async Task<T> CallApi<T>(string url, string method, object data) where T : new()
        {
            // url is appended after a single '/', so a leading slash in url would produce "//";
            // query strings pass through unchanged.
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(BaseUrl + "/" + url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = method;
            // Each call opens and closes its own connection rather than reusing one.
            httpWebRequest.KeepAlive = false;

            // Building this log line runs a DNS lookup on every request.
            LogProcessor.Log(
                "BaseApiService",
                "IP = " + GetLocalIPAddresses() + ";; URL = " + BaseUrl + "/" + url + ";; method = " + method + " ", false);

            HttpWebResponse httpResponse;

            try
            {
                if (data != null)
                {
                    var json = JsonConvert.SerializeObject(data);

                    // Disposing the writer flushes the JSON and closes the request stream, which
                    // has to happen before GetResponseAsync is awaited.
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                    }
                }
                else
                {
                    // With no body, the request declares an explicit zero length.
                    httpWebRequest.ContentLength = 0;
                }

                LogProcessor.Log(
                    LogProcessor.Level.Debug, "BaseApiService", "awaiting http response...", false);
                httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync();
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException for error statuses such as 404 or 500. When a
                // response did come back, it is taken over and judged by the status check below
                // instead of failing here.
                if (ex.Response is HttpWebResponse)
                {
                    LogProcessor.Log(
                        LogProcessor.Level.Debug,  "BaseApiService", "Caught WebException => converting to HttpWebResponse", false);
                    httpResponse = ex.Response as HttpWebResponse;
                }
                else
                {
                    // When there is no response at all, as with a DNS failure or timeout, the cast
                    // gives null and the status code falls back to 0.
                    var systemException = new ApiException(
                        ApiMessageGeneric,
                        ex.Message,
                        ((HttpWebResponse) ex.Response)?.StatusCode ?? 0);

                    LogProcessor.Log(
                        LogProcessor.Level.Debug, "BaseApiService",
                        systemException.Message + ";; " + systemException.ApiDetails + ";; code = " +
                        systemException.HttpStatusCode, false);
                    throw systemException;
                }
            }
            catch (Exception ex)
            {
                // Any other failure while serializing, writing or sending is reported with status
                // 500.
                var systemException = new ApiException(ApiMessageGeneric, ex.Message, HttpStatusCode.InternalServerError);
                LogProcessor.Log(LogProcessor.Level.Info, "BaseApiService",systemException.Message + ";; " + systemException.ApiDetails + ";; code = " +
                                 systemException.HttpStatusCode, false);
                throw systemException;
            }

            string response;

            // The body is read in full before the status is checked, so an error body can be
            // carried into ApiDetails.
            using (Stream stream = httpResponse.GetResponseStream())
            {
                if (stream == null)
                {
                    LogProcessor.Log(
                        LogProcessor.Level.Debug, "BaseApiService", "Null Response from Stream", false);
                    response = null;
                }
                else
                {

                    using (StreamReader sr = new StreamReader(stream))
                    {
                        LogProcessor.Log(LogProcessor.Level.Debug, "BaseApiService", "Attempting to read file...", false);
                        response = sr.ReadToEnd();
                    };

                }

            }

            // Only 200, 201, 202 and 204 count as success; any other status, including other 2xx
            // codes such as 206, takes the error branch.
            if (httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.NoContent ||
                httpResponse.StatusCode == HttpStatusCode.Created || httpResponse.StatusCode == HttpStatusCode.Accepted)
            {
                var settings = new JsonSerializerSettings();

                try
                {
                    LogProcessor.Log(
                        LogProcessor.Level.Info, "BaseApiService", "Converting Repsonse to Json;; code = " +
                                                                   httpResponse.StatusCode, false);
                    // A body that is not JSON or does not fit T's shape throws a JsonException, which
                    // is reported as an API version mismatch.
                    return (JsonConvert.DeserializeObject<T>(response, settings));
                }
                catch (JsonException ex)
                {
                    var systemException = new ApiException("Bay Manager is using an outdated version of the Data-Manager APIs", ex.Message, HttpStatusCode.InternalServerError);
                    LogProcessor.Log(
                        LogProcessor.Level.Info, "BaseApiService", systemException.Message + ";; " + systemException.ApiDetails + ";; code = " +
                                     systemException.HttpStatusCode, false);
                    throw systemException;
                }
                
            }
            else
            {
                // An error body, when present, becomes ApiDetails, and a null body uses
                // placeholder text. The received status is not passed on, so every such error
                // reports 500.
                var errorMessage = response ?? "errorMessage";
                var systemException = new ApiException(ApiMessageGeneric, errorMessage, HttpStatusCode.InternalServerError);
                LogProcessor.Log(
                    LogProcessor.Level.Debug, "BaseApiService", systemException.Message + ";; " + systemException.ApiDetails + ";; code = " +
                                 systemException.HttpStatusCode, false);
                throw systemException;
            }
        }
        #endregion
    }
}
