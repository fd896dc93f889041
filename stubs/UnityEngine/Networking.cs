// Stand-in for UnityEngine.Networking: real HTTP through HttpClient, completed on the main thread.
using System.Text;
using MetadataExtractor;

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new();

        public void AddField(string fieldName, string value) => fields.Add(new(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class DownloadHandler
    {
        internal byte[] data = Array.Empty<byte>();

        public string text => Encoding.UTF8.GetString(data);

        internal virtual async Task Receive(Stream body, UnityWebRequest request, CancellationToken token)
        {
            var memory = new MemoryStream();
            await Copy(body, memory, request, token);
            data = memory.ToArray();
        }

        protected static async Task Copy(Stream body, Stream target, UnityWebRequest request, CancellationToken token)
        {
            var buffer = new byte[65536];
            long received = 0;
            for (int n; (n = await body.ReadAsync(buffer, token)) > 0;)
            {
                await target.WriteAsync(buffer.AsMemory(0, n), token);
                received += n;
                if (request.contentLength > 0) request.progress = (float)received / request.contentLength;
            }
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Writes to its path as the body arrives.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path) => this.path = path;

        internal override async Task Receive(Stream body, UnityWebRequest request, CancellationToken token)
        {
            using var file = File.Create(path);
            await Copy(body, file, request, token);
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A texture of the image's real width and height; null when the bytes are no image.</summary>
        public Texture2D texture
        {
            get
            {
                int width = 0, height = 0;
                try
                {
                    foreach (var directory in ImageMetadataReader.ReadMetadata(new MemoryStream(data)))
                        foreach (var tag in directory.Tags)
                            if (tag.Name == "Image Width") width = directory.GetInt32(tag.Type);
                            else if (tag.Name == "Image Height") height = directory.GetInt32(tag.Type);
                }
                catch (ImageProcessingException) { }
                // Only the image's width and height are read from its metadata and no pixels are
                // decoded, unlike Unity, whose texture holds the decoded image.
                return width > 0 && height > 0 ? new Texture2D(width, height) : null;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new();
        private readonly string url, method;
        private HttpContent content;
        private readonly Dictionary<string, string> headers = new();
        private readonly CancellationTokenSource abort = new();
        internal volatile float progress;
        internal long contentLength;

        public DownloadHandler downloadHandler;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        /// <summary>No connection, or aborted.</summary>
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public float downloadProgress => isDone ? 1f : progress;

        public UnityWebRequest(string url) : this(url, "GET") { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>Sends the form as a form-urlencoded body.</summary>
        public static UnityWebRequest Post(string uri, WWWForm form)
            => new UnityWebRequest(uri, "POST") { content = new FormUrlEncodedContent(form.fields), downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public void Abort() => abort.Cancel();
        /// <summary>
        /// Does nothing here, so a request already sent keeps running; Unity's Dispose releases the
        /// request's resources.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Each call starts another send, unlike Unity, which throws InvalidOperationException when
        /// a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            var context = Engine.context;
            Task.Run(Send).ContinueWith(_ => context.Post(__ =>
            {
                isDone = true;
                operation.Complete();
            }, null));
            return operation;
        }

        private async Task Send()
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
                // A header that HttpRequestHeaders refuses, such as Content-Type, is dropped here
                // without any error, while Unity sends the value set with SetRequestHeader.
                foreach (var (name, value) in headers) request.Headers.TryAddWithoutValidation(name, value);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, abort.Token);
                responseCode = (long)response.StatusCode;
                if (isHttpError) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                contentLength = response.Content.Headers.ContentLength ?? 0;
                if (downloadHandler != null) await downloadHandler.Receive(await response.Content.ReadAsStreamAsync(abort.Token), this, abort.Token);
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = abort.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }
    }
}
