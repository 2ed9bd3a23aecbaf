// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking), which can't be had here: it sends
// the real request with .NET's HttpClient, to the URL as the script writes it. HttpClient honours
// the http_proxy setting, which points it at this machine.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();

        readonly HttpRequestMessage request;
        Task sending;

        UnityWebRequest(HttpMethod method, string url) { request = new HttpRequestMessage(method, url); }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        // A failed transport only; the HTTP status is in responseCode
        public bool isError { get; private set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone => sending != null && sending.IsCompleted;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri);

        // As Unity does, a string body is URL-escaped and sent as a form
        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest www = new UnityWebRequest(HttpMethod.Post, uri);
            www.request.Content = new StringContent(Uri.EscapeDataString(postData), Encoding.UTF8,
                "application/x-www-form-urlencoded");
            return www;
        }

        public AsyncOperation Send()
        {
            sending = Exchange();
            return new AsyncOperation(sending);
        }

        async Task Exchange()
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException e)
            {
                isError = true;
                error = e.Message;
            }
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
