// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP (remote hosts sent to Engine.server) and file reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            m_Request = request;
        }

        public override bool isDone
        {
            get { return m_Request.isDone; }
        }

        /// <summary>
        /// Jumps from 0 straight to 1 when the request finishes, whereas Unity reports intermediate
        /// progress while the request is under way.
        /// </summary>
        public override float progress
        {
            get { return m_Request.isDone ? 1f : 0f; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private const int k_RedirectLimit = 32;

        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            AutomaticDecompression = DecompressionMethods.All
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation m_Operation;
        private DownloadHandler m_DownloadHandler;
        private byte[] m_Upload;
        private volatile bool m_IsDone;

        public UnityWebRequest(string url) : this(url, "GET")
        {
        }

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; private set; }

        public Uri uri
        {
            get { return new Uri(MakeAbsolute(url)); }
        }

        public string method { get; private set; }

        public DownloadHandler downloadHandler
        {
            get { return m_DownloadHandler; }
            set
            {
                CheckNotSent();
                m_DownloadHandler = value;
            }
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return !isNetworkError && responseCode >= 400; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            // A null formData throws here, whereas Unity's Post accepts null and sends the POST
            // with no body. Of the form's headers only Content-Type is set, whereas Unity copies
            // every header the form supplies.
            byte[] body = formData.data;
            if (body.Length > 0)
            {
                request.m_Upload = body;
                request.SetRequestHeader("Content-Type", formData.contentType);
            }
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckNotSent();
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a request header with a null or empty name");
            }
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            CheckNotSent();
            m_Operation = new UnityWebRequestAsyncOperation(this);
            DownloadHandler handler = m_DownloadHandler;
            Task.Run(() => Run(handler));
            return m_Operation;
        }

        public void Dispose()
        {
            // Only cancels a request that is still running, and the download handler is left as it
            // is, whereas Unity's Dispose also disposes the request's handlers by default.
            m_Cancel.Cancel();
        }

        private void CheckNotSent()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be modified or sent again");
            }
        }

        private async Task Run(DownloadHandler handler)
        {
            CancellationToken token = m_Cancel.Token;
            try
            {
                Uri target = new Uri(MakeAbsolute(url));
                if (target.IsFile)
                {
                    byte[] bytes = await File.ReadAllBytesAsync(target.LocalPath, token);
                    handler?.Receive(bytes);
                }
                else
                {
                    await Fetch(target, handler, token);
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = Describe(e, token);
            }
            m_IsDone = true;
            Runtime.s_Context.Post(_ => m_Operation.Complete(), null);
        }

        private async Task Fetch(Uri target, DownloadHandler handler, CancellationToken token)
        {
            string verb = method;
            byte[] body = m_Upload;
            for (int hops = 0; ; hops++)
            {
                using HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(verb), Engine.Redirect(target.AbsoluteUri));
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                }
                foreach (KeyValuePair<string, string> header in m_Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using HttpResponseMessage response = await s_Client.SendAsync(message, token);
                int code = (int)response.StatusCode;
                if (code >= 300 && code < 400 && response.Headers.Location != null)
                {
                    if (hops == k_RedirectLimit)
                    {
                        throw new HttpRequestException("Redirect limit exceeded");
                    }
                    target = new Uri(target, response.Headers.Location);
                    if (code == 303 || ((code == 301 || code == 302) && verb == "POST"))
                    {
                        verb = "GET";
                        body = null;
                    }
                    continue;
                }
                byte[] bytes = await response.Content.ReadAsByteArrayAsync(token);
                handler?.Receive(bytes);
                responseCode = code;
                if (code >= 400)
                {
                    error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                }
                return;
            }
        }

        private static string Describe(Exception e, CancellationToken token)
        {
            if (e is OperationCanceledException && token.IsCancellationRequested)
            {
                return "Request aborted";
            }
            if (e is UriFormatException || e is ArgumentNullException)
            {
                return "Malformed URL";
            }
            if (e is FileNotFoundException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            {
                return "Cannot connect to destination host";
            }
            if (e is HttpRequestException http)
            {
                switch (http.HttpRequestError)
                {
                    case HttpRequestError.NameResolutionError:
                        return "Cannot resolve destination host";
                    case HttpRequestError.ConnectionError:
                        return "Cannot connect to destination host";
                    case HttpRequestError.SecureConnectionError:
                        return "Unable to complete SSL connection";
                }
            }
            return e.Message;
        }

        private static string MakeAbsolute(string url)
        {
            if (Path.IsPathFullyQualified(url))
            {
                return new Uri(url).AbsoluteUri;
            }
            if (url.StartsWith("//", StringComparison.Ordinal))
            {
                return "http:" + url;
            }
            // Comme Unity, une adresse sans schéma se lit par rapport à http://localhost/ (hôte local, hors Engine.server).
            return url.Contains("://") ? url : new Uri(new Uri("http://localhost/"), url).AbsoluteUri;
        }
    }
}
