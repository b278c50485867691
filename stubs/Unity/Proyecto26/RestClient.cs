// Stand-in for Proyecto26's RestClient for Unity: sends real HTTP and settles the returned promise
// on the thread that made the call (through its SynchronizationContext, which the engine stand-in
// drains every frame; on the thread pool when there is none). A network failure or an HTTP status
// of 400 or more rejects with a RequestException.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RSG;

namespace Proyecto26
{
    public static class RestClient
    {
        private static readonly HttpClient Http = new HttpClient();

        public static IPromise<ResponseHelper> Get(RequestHelper options)
        {
            return Request("GET", options);
        }

        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            return Request("POST", options);
        }

        public static IPromise<ResponseHelper> Put(RequestHelper options)
        {
            return Request("PUT", options);
        }

        public static IPromise<ResponseHelper> Delete(RequestHelper options)
        {
            return Request("DELETE", options);
        }

        private static IPromise<ResponseHelper> Request(string method, RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            SynchronizationContext caller = SynchronizationContext.Current;

            Send(method, options).ContinueWith(sent =>
            {
                Action settle = () =>
                {
                    if (sent.Status == TaskStatus.RanToCompletion)
                    {
                        var (response, reason) = sent.Result;
                        if (response.StatusCode >= 400)
                            promise.Reject(new RequestException(
                                "HTTP/1.1 " + response.StatusCode + " " + reason, response.StatusCode, response.Text));
                        else
                            promise.Resolve(response);
                    }
                    else
                    {
                        Exception cause = sent.Exception?.GetBaseException();
                        promise.Reject(new RequestException(
                            cause?.Message ?? "Request failed", 0, null));
                    }
                };
                if (caller != null)
                    caller.Post(_ => settle(), null);
                else
                    settle();
            }, TaskScheduler.Default);

            return promise;
        }

        /// <summary>The one place that talks to the network.</summary>
        private static async Task<(ResponseHelper response, string reason)> Send(string method, RequestHelper options)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(method), options.Uri))
            {
                if (options.BodyString != null)
                {
                    request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(options.BodyString));
                    string type = string.IsNullOrEmpty(options.ContentType) ? "application/json" : options.ContentType;
                    if (!request.Content.Headers.TryAddWithoutValidation("Content-Type", type))
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                }
                else if (options.SimpleForm != null)
                {
                    request.Content = new FormUrlEncodedContent(options.SimpleForm);
                }

                if (options.Headers != null)
                {
                    foreach (KeyValuePair<string, string> header in options.Headers)
                    {
                        if (request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            continue;
                        if (request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }

                using (HttpResponseMessage reply = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return (new ResponseHelper((long)reply.StatusCode, text), reply.ReasonPhrase);
                }
            }
        }
    }
}
