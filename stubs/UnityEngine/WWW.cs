// Stand-in for UnityEngine.WWW, WWWForm and AssetBundle: real HTTP (plain http to the local stand-in server) on a background task, only to 127.0.0.1 / hosts mapped by env GAME_HOSTS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(20) };
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        volatile bool _isDone;
        string _error;
        byte[] _bytes = new byte[0];
        Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();
        Texture2D _texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { Finish(null, "Malformed URL: " + url); return; }
            if (uri.IsFile) { Task.Run(() => ReadFile(uri.LocalPath)); return; }
            string target = MapHost(uri);
            if (target == null) { Finish(null, "Could not resolve host: " + uri.Host); return; }
            // The scheme is always rewritten to plain http, so an https address is sent
            // unencrypted to the mapped target, keeping its path and query.
            Uri mapped = new Uri("http://" + target + uri.PathAndQuery);
            Task.Run(() => Send(mapped, postData, headers));
        }

        static string MapHost(Uri uri)
        {
            string hosts = Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "";
            string hostPort = uri.Host + ":" + uri.Port, found = null;
            foreach (string entry in hosts.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string name = entry.Substring(0, eq).Trim();
                if (string.Equals(name, hostPort, StringComparison.OrdinalIgnoreCase)) { found = entry.Substring(eq + 1).Trim(); break; }
                if (string.Equals(name, uri.Host, StringComparison.OrdinalIgnoreCase)) found = entry.Substring(eq + 1).Trim();
            }
            string target = found ?? uri.Authority;
            if (target.IndexOf(':') < 0) target += ":" + uri.Port;
            string host = target.Substring(0, target.LastIndexOf(':'));
            return host == "127.0.0.1" || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ? target : null;
        }

        void ReadFile(string path)
        {
            try { Finish(File.ReadAllBytes(path), null); }
            catch (Exception) { Finish(null, "Couldn't open file " + path); }
        }

        async Task Send(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                string contentType = "application/x-www-form-urlencoded";
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request, _cancel.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    Dictionary<string, string> rh = new Dictionary<string, string>();
                    rh["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    _responseHeaders = rh;
                    Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(null, e is TaskCanceledException ? "Request timeout" : e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        }

        void Finish(byte[] body, string error)
        {
            _bytes = body ?? new byte[0];
            _error = error;
            _isDone = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return _isDone; } }
        public string error { get { return _isDone ? _error : null; } }
        public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }
        public string text
        {
            get
            {
                if (!_isDone) return "";
                string s = Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        /// <summary>
        /// Progress jumps straight from 0 to 1 when the request ends, whereas Unity reports partial
        /// download progress along the way.
        /// </summary>
        public float progress { get { return _isDone ? 1f : 0f; } }
        public float uploadProgress { get { return _isDone ? 1f : 0f; } }
        public Dictionary<string, string> responseHeaders { get { return _isDone ? _responseHeaders : new Dictionary<string, string>(); } }
        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(2, 2);
                    // Only the size comes from the downloaded bytes, through LoadImage, so the
                    // texture's pixels stay blank.
                    if (_isDone && _bytes.Length > 0) _texture.LoadImage(_bytes);
                }
                return _texture;
            }
        }
        /// <summary>
        /// This gives an empty bundle whatever bytes were downloaded, whereas Unity builds the
        /// bundle from the data.
        /// </summary>
        public AssetBundle assetBundle { get { return _isDone && _error == null ? new AssetBundle() : null; } }
        public void Dispose() { _cancel.Cancel(); }

        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return HttpUtility.UrlDecode(s); }
    }

    public sealed class WWWForm
    {
        List<KeyValuePair<string, byte[]>> _fields = new List<KeyValuePair<string, byte[]>>();
        List<string[]> _fileInfo = new List<string[]>();
        bool _multipart;
        const string Boundary = "----StandInFormBoundary7MA4YWxk";

        public void AddField(string fieldName, string value) { Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, fieldName + ".dat", "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { _multipart = true; Add(fieldName, contents, fileName, mimeType ?? "application/octet-stream"); }
        void Add(string name, byte[] value, string fileName, string mime)
        {
            _fields.Add(new KeyValuePair<string, byte[]>(name, value));
            _fileInfo.Add(new string[] { fileName, mime });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = _multipart ? "multipart/form-data; boundary=\"" + Boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream ms = new MemoryStream();
                for (int i = 0; i < _fields.Count; i++)
                {
                    string name = _fields[i].Key;
                    byte[] value = _fields[i].Value;
                    if (!_multipart)
                    {
                        string part = (i > 0 ? "&" : "") + HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value);
                        byte[] b = Encoding.ASCII.GetBytes(part);
                        ms.Write(b, 0, b.Length);
                        continue;
                    }
                    string head = "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"" +
                        (_fileInfo[i][0] != null ? "; filename=\"" + _fileInfo[i][0] + "\"\r\nContent-Type: " + _fileInfo[i][1] : "") + "\r\n\r\n";
                    byte[] hb = Encoding.UTF8.GetBytes(head);
                    ms.Write(hb, 0, hb.Length);
                    ms.Write(value, 0, value.Length);
                    ms.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                }
                if (_multipart) { byte[] end = Encoding.ASCII.GetBytes("--" + Boundary + "--\r\n"); ms.Write(end, 0, end.Length); }
                return ms.ToArray();
            }
        }
    }

    public sealed class AssetBundle : Object
    {
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            // The request finishes at once, giving a blank 2x2 texture for texture types and null
            // for every other type; Unity loads the named asset from the bundle.
            r.asset = type == typeof(Texture2D) || type == typeof(Texture) ? new Texture2D(2, 2) : null;
            if (r.asset != null) r.asset.name = name;
            r._isDone = true; r._progress = 1f;
            return r;
        }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
    }
}
