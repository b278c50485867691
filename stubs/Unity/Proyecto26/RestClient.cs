// Stand-in for Proyecto26's RestClient for Unity: sends the request through the engine's
// UnityWebRequest, so the returned promise settles on the frame loop. A network failure or an HTTP
// status of 400 or more rejects with a RequestException.
using System.Net.Http;
using System.Text;
using RSG;
using UnityEngine.Networking;

namespace Proyecto26
{
    public static class RestClient
    {
        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            return Request(UnityWebRequest.kHttpVerbPOST, options);
        }

        public static IPromise<ResponseHelper> Put(RequestHelper options)
        {
            return Request(UnityWebRequest.kHttpVerbPUT, options);
        }

        /// <summary>
        /// Only the body string, form, content type and headers of options are read; other
        /// RequestHelper settings, such as Timeout and Retries, are ignored, unlike the library.
        /// </summary>
        private static IPromise<ResponseHelper> Request(string method, RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            UploadHandler upload = null;
            if (options.BodyString != null)
                upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(options.BodyString))
                { contentType = string.IsNullOrEmpty(options.ContentType) ? "application/json" : options.ContentType };
            else if (options.SimpleForm != null)
                upload = new UploadHandlerRaw(new FormUrlEncodedContent(options.SimpleForm).ReadAsByteArrayAsync().Result)
                { contentType = "application/x-www-form-urlencoded" };

            var request = new UnityWebRequest(options.Uri, method, new DownloadHandlerBuffer(), upload);
            if (options.Headers != null)
                foreach (var header in options.Headers)
                    request.SetRequestHeader(header.Key, header.Value);

            request.SendWebRequest().completed += _ =>
            {
                string text = request.downloadHandler.text;
                if (request.result == UnityWebRequest.Result.Success)
                    promise.Resolve(new ResponseHelper(request.responseCode, text));
                else
                    promise.Reject(new RequestException(request.error, request.responseCode, text));
            };
            return promise;
        }
    }
}
