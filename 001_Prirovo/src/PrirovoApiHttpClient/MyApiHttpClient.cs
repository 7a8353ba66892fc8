/*
 * A thin wrapper over one shared HttpClient that the API calls go through. GetAsync and PostAsync
 * build a request whose URL is url followed by query, and PostAsync adds a UTF-8 string body. Both
 * then go through Send, which copies the given headers onto that single request rather than onto
 * the shared client, so calls carrying different tokens don't mix.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Prirovo.PrirovoApiHttpClient
{
    public static class MyApiHttpClient
    {
        /// <summary>
        /// One client serves every request, so connections are reused rather than opened per call.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient();

        public static Task<HttpResponseMessage> GetAsync(string url, string query, Dictionary<string, string> headers)
        {
            // query is appended as is, so it must carry its own leading "?" or be empty.
            return Send(new HttpRequestMessage(HttpMethod.Get, url + query), headers);
        }

        /// <summary>
        /// The body goes as JSON when isJson is true, else as a URL-encoded form.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(string url, string body, string query, Dictionary<string, string> headers, bool isJson)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url + query)
            {
                Content = new StringContent(body ?? "", Encoding.UTF8, isJson ? "application/json" : "application/x-www-form-urlencoded")
            };
            return Send(request, headers);
        }

        internal static Task<HttpResponseMessage> Send(HttpRequestMessage request, Dictionary<string, string> headers)
        {
            // TryAddWithoutValidation takes a value such as "Bearer " plus a token without parsing
            // it. It skips, rather than throws on, a header that can't go on a request.
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return Client.SendAsync(request);
        }

        /// <summary>
        /// The content is already buffered when SendAsync completes, so this does not block.
        /// </summary>
        public static string GetHttpResponseMessageContent(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
