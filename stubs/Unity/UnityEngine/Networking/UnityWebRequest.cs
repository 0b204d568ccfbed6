// Stand-in for Unity's UnityEngine.Networking web requests: each request runs on a background task
// over one HttpClient that uses the default system proxy (so HTTP_PROXY redirects every request);
// the player loop polls the returned operation's isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = true, UseCookies = false })
        { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] body;
        string contentType;
        CancellationTokenSource cts;
        UnityWebRequestAsyncOperation operation;
        volatile bool aborted;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; }
        public string method { get; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => !isNetworkError && responseCode >= 400;

        public static UnityWebRequest Post(string url, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var ms = new MemoryStream();
            void Write(string s) => ms.Write(Encoding.UTF8.GetBytes(s));
            foreach (var section in multipartFormSections)
            {
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"");
                if (section.fileName != null) Write("; filename=\"" + section.fileName + "\"");
                if (section.contentType != null) Write("\r\nContent-Type: " + section.contentType);
                Write("\r\n\r\n");
                ms.Write(section.sectionData);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            return new UnityWebRequest(url, kHttpVerbPOST)
            {
                body = ms.ToArray(),
                contentType = "multipart/form-data; boundary=" + boundary,
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Every call starts another request on the thread pool; Unity's SendWebRequest throws
        /// InvalidOperationException when the request has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var handler = downloadHandler;
            Task.Run(() => Run(handler));
            return operation;
        }

        async Task Run(DownloadHandler handler)
        {
            Stream sink = null;
            bool failed = true;
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                responseCode = (long)response.StatusCode;
                if (handler != null)
                {
                    sink = handler.Begin();
                    using var stream = await response.Content.ReadAsStreamAsync(cts.Token);
                    await stream.CopyToAsync(sink, cts.Token);
                }
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                failed = false;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = aborted ? "Request aborted" : e is OperationCanceledException ? "Request timeout" : (e.InnerException ?? e).Message;
            }
            finally
            {
                handler?.End(sink, failed);
                operation.isDone = true;
            }
        }

        public void Abort()
        {
            aborted = true;
            cts?.Cancel();
        }

        /// <summary>
        /// This only aborts a request that is still running; Unity's Dispose also frees the request
        /// and, by default, its download handler.
        /// </summary>
        public void Dispose()
        {
            if (operation != null && !operation.isDone) Abort();
        }
    }

    public abstract class DownloadHandler
    {
        /// <summary>Opens the stream the response body is copied to.</summary>
        internal abstract Stream Begin();
        /// <summary>Closes the body stream (null when no body arrived); failed on a network error or abort.</summary>
        internal virtual void End(Stream sink, bool failed) => sink?.Dispose();
        public virtual byte[] data => null;
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        byte[] received = Array.Empty<byte>();
        internal override Stream Begin() => new MemoryStream();
        internal override void End(Stream sink, bool failed)
        {
            if (sink is MemoryStream ms) received = ms.ToArray();
        }
        public override byte[] data => received;
    }

    /// <summary>Writes the body, also an HTTP error's, to a file.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        public bool removeFileOnAbort { get; set; }
        internal override Stream Begin() => new FileStream(path, FileMode.Create, FileAccess.Write);
        internal override void End(Stream sink, bool failed)
        {
            sink?.Dispose();
            if (sink != null && failed && removeFileOnAbort) File.Delete(path);
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data);
        }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => null;
    }
}
