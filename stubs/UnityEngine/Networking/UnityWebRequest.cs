// Stand-in for the Unity engine (UnityEngine): UnityWebRequest over HttpClient; the answer arrives asynchronously.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly string method;
        readonly string url;
        readonly HttpContent content;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        Task task;
        long responseCode;
        string failure;

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        UnityWebRequest(string method, string url, HttpContent content)
        {
            this.method = method;
            this.url = url;
            this.content = content;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest("GET", uri, null);
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return new UnityWebRequest("POST", uri, Multipart(multipartFormSections));
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest("POST", uri, Multipart(formData.sections));
        }

        internal static HttpContent Multipart(IEnumerable<IMultipartFormSection> sections)
        {
            var form = new MultipartFormDataContent();
            foreach (var section in sections)
            {
                var part = new ByteArrayContent(section.sectionData ?? new byte[0]);
                if (!string.IsNullOrEmpty(section.contentType))
                    part.Headers.TryAddWithoutValidation("Content-Type", section.contentType);
                if (section.fileName != null)
                    form.Add(part, section.sectionName, section.fileName);
                else
                    form.Add(part, section.sectionName);
            }
            return form;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        // Starts the request; the operation (and isDone) completes when the whole answer has arrived or the call failed.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns a new operation over the same running request, while Unity
            // throws because the request has already been sent.
            if (task == null)
                task = Run();
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url) { Content = content })
                {
                    foreach (var header in headers)
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using (var response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (downloadHandler != null)
                            downloadHandler.data = body;
                        responseCode = (long)response.StatusCode;
                        if (responseCode >= 400)
                            failure = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = "Cannot connect to destination host (" + e.Message + ")";
            }
        }

        public bool isDone => task != null && task.IsCompleted;

        public bool isNetworkError => isDone && responseCode == 0 && failure != null;

        public bool isHttpError => isDone && responseCode >= 400;

        public string error => isDone ? failure : null;

        public void Dispose()
        {
            // Only the body content is disposed and a request still in flight keeps running,
            // whereas Unity aborts it on Dispose.
            content?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }
}
