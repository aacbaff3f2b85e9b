// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and the legacy WWW / WWWForm:
// real HTTP through HttpClient, run on a thread-pool task; the AsyncOperation that Send()/SendWebRequest()
// returns is what a coroutine yields on. Asking isDone waits for the response (within the request's
// timeout), so the simulated frames never outrun the network: game time is not a wall clock.
// Setting GAME_SERVER_URL (e.g. http://127.0.0.1:5080) replaces every request's scheme, host and port,
// keeping path and query, so the game's placeholder hosts reach the stand-in server on this machine.
// Without it requests go where the URL says, with a short timeout. isError means a
// transport failure (as in Unity 5.x), not an HTTP error status.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] _data;
        public bool isDone { get; internal set; }
        public virtual byte[] data => _data;
        public virtual string text => _data == null ? null : Encoding.UTF8.GetString(_data);
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] _data;
        public byte[] data => _data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { _data = data; }
    }

    /// <summary>What Send()/SendWebRequest() return: done when the request's response (or failure) is in.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone
        {
            get
            {
                bool done = webRequest == null || webRequest.isDone;
                if (done) InvokeCompleted();
                return done;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        /// <summary>Seconds a request may take.</summary>
        public static int DefaultTimeoutSeconds = 10;

        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(3),
            AllowAutoRedirect = true,
            UseCookies = false,
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        volatile bool _done;
        Task _task;
        volatile bool _sent;
        CancellationTokenSource _cts;
        UnityWebRequestAsyncOperation _op;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get { _task?.Wait(); return _done; } }
        public bool isError => _done && error != null && !_httpErrorOnly;
        public string error { get; private set; }
        bool _httpErrorOnly;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
            => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            _headers[name] = value ?? "";
        }

        public string GetResponseHeader(string name) { lock (_responseHeaders) return _responseHeaders.TryGetValue(name, out var v) ? v : null; }

        /// <summary>The old (pre-2017.2) name of SendWebRequest.</summary>
        public AsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) return _op;
            _op = new UnityWebRequestAsyncOperation { webRequest = this };
            _sent = true;
            _cts = new CancellationTokenSource();
            string target = RedirectUrl(url);
            _cts.CancelAfter(TimeSpan.FromSeconds(DefaultTimeoutSeconds));
            var ct = _cts.Token;
            _task = Task.Run(() => Run(target, ct));
            return _op;
        }

        public void Dispose()
        {
            try { _cts?.Cancel(); } catch (ObjectDisposedException) { }
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        /// <summary>GAME_SERVER_URL's scheme, host and port, with the request's path and query.</summary>
        internal static string RedirectUrl(string original)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(original)) return original;
            if (!Uri.TryCreate(original, UriKind.Absolute, out var u) || !Uri.TryCreate(server, UriKind.Absolute, out var s)) return original;
            string basePath = s.AbsolutePath.TrimEnd('/');
            return s.Scheme + "://" + s.Authority + basePath + u.PathAndQuery;
        }

        async Task Run(string target, CancellationToken ct)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), target);
                byte[] body = uploadHandler?.data;
                string contentType = uploadHandler?.contentType;
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    if (_headers.TryGetValue("Content-Type", out var ctHeader)) contentType = ctHeader;
                    if (!string.IsNullOrEmpty(contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (var h in _headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var resp = await s_client.SendAsync(msg, ct).ConfigureAwait(false);
                byte[] data = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                lock (_responseHeaders)
                {
                    foreach (var h in resp.Headers) _responseHeaders[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) _responseHeaders[h.Key] = string.Join(", ", h.Value);
                }
                if (downloadHandler != null) { downloadHandler._data = data; downloadHandler.isDone = true; }
                if ((int)resp.StatusCode >= 400)
                {
                    _httpErrorOnly = true;
                    error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                error = e.InnerException?.Message ?? e.Message;
                if (string.IsNullOrEmpty(error)) error = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                _done = true;
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>A form the game only passes to WWW, with no fields added: WWW posts it empty.</summary>
    public class WWWForm
    {
    }

    /// <summary>The legacy WWW: a GET (or, with a form, an empty POST) a coroutine yields on.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest _req;

        public WWW(string url)
        {
            _req = UnityWebRequest.Get(url);
            _req.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            _req = new UnityWebRequest(url, form == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            _req.SendWebRequest();
        }

        public override bool keepWaiting => !_req.isDone;
        public bool isDone => _req.isDone;
        /// <summary>Null on success; the transport or HTTP error otherwise.</summary>
        public string error => _req.isDone ? _req.error : null;
        public string text => _req.isDone ? _req.downloadHandler?.text ?? "" : "";
        public void Dispose() => _req.Dispose();
    }
}
