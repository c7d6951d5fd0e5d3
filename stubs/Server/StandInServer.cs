// Stand-in for the game's web services (settings site, MixPanel, geo-ip, mailing list, receipt validator): files for GET; each POST
// answered by its path from what was sent: the mailing list keeps its addresses in the folder (mailinglist.txt), receipt
// validation answers not valid (billing answers unpaid); any other POST is not found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    // A plain TCP loop rather than HttpListener: HttpListener rejects the Host names the game's URLs carry (GAME_HOSTS maps them here).
    public class StandInServer
    {
        public const string TrackResponse = "1";
        /// <summary>
        /// Every receipt gets this answer, so no purchase ever validates here, whereas a real
        /// receipt validator checks the receipt it is sent.
        /// </summary>
        public const string ReceiptResponse = "{\"result\":\"Invalid\"}";

        TcpListener _listener;
        string _root;

        public int Port { get; private set; }

        public int Start(string folder) { return Start(folder, 0); }

        public int Start(string folder, int port)
        {
            _root = Path.GetFullPath(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            TcpListener listener = _listener;
            Thread thread = new Thread(() => AcceptLoop(listener));
            thread.IsBackground = true;
            thread.Start();
            return Port;
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Stop();
            _listener = null;
        }

        void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                Task.Run(() => Handle(client));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string head = ReadHead(stream);
                    if (head == null) return;
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = lines[0].Split(' ');
                    if (requestLine.Length < 2) return;
                    int contentLength = 0;
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0 && lines[i].Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                            int.TryParse(lines[i].Substring(colon + 1).Trim(), out contentLength);
                    }
                    // The body is read only by its Content-Length, so a chunked body is not read
                    // and is handled as empty, and each connection carries one request before it
                    // is closed, unlike a full HTTP server.
                    byte[] body = new byte[contentLength];
                    for (int read = 0; read < contentLength; )
                    {
                        int n = stream.Read(body, read, contentLength - read);
                        if (n <= 0) break;
                        read += n;
                    }

                    int status;
                    string contentType;
                    byte[] content = Answer(requestLine[0], requestLine[1], body, out status, out contentType);
                    Console.WriteLine("Server: " + lines[0] + " -> " + status);
                    string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Method Not Allowed";
                    string header = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + contentType +
                        "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headerBytes = Encoding.ASCII.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    if (requestLine[0] != "HEAD") stream.Write(content, 0, content.Length);
                    stream.Flush();
                }
                catch (IOException) { }
            }
        }

        static string ReadHead(NetworkStream stream)
        {
            List<byte> bytes = new List<byte>();
            while (bytes.Count < 65536)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                int c = bytes.Count;
                if (c >= 4 && bytes[c - 4] == '\r' && bytes[c - 3] == '\n' && bytes[c - 2] == '\r' && bytes[c - 1] == '\n')
                    return Encoding.ASCII.GetString(bytes.ToArray(), 0, c - 4);
            }
            return null;
        }

        byte[] Answer(string method, string target, byte[] body, out int status, out string contentType)
        {
            status = 200;
            contentType = "text/plain";
            int query = target.IndexOf('?');
            string path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query));
            // A POST endpoint is chosen only by the end of its path (and, for the validator, by
            // the site query field), so the Host header and any leading folders play no part,
            // unlike the separate real services.
            if (method == "POST")
            {
                contentType = "application/json";
                if (path.EndsWith("/emailsignup.php", StringComparison.Ordinal))
                    return Encoding.UTF8.GetBytes(SignUp(FormField(Encoding.UTF8.GetString(body), "jsonData")));
                if (path.EndsWith("/go", StringComparison.Ordinal) && FormField(target.Substring(query + 1), "site") == "receiptvalidator")
                    return Encoding.UTF8.GetBytes(ReceiptResponse);
                status = 404;
                return new byte[0];
            }
            if (method != "GET" && method != "HEAD")
            {
                status = 405;
                return new byte[0];
            }
            string file = FindFile(path);
            if (file != null)
            {
                contentType = ContentType(file);
                return File.ReadAllBytes(file);
            }
            // Mixpanel's track endpoint answers 1 when it accepts an event; here nothing is
            // recorded, and any GET under /track without a matching file gets that answer.
            if (path.StartsWith("/track", StringComparison.Ordinal)) return Encoding.UTF8.GetBytes(TrackResponse);
            status = 404;
            return new byte[0];
        }

        static string FormField(string form, string name)
        {
            foreach (string pair in form.Split('&'))
                if (pair.StartsWith(name + "=", StringComparison.Ordinal))
                    return WebUtility.UrlDecode(pair.Substring(name.Length + 1));
            return null;
        }

        // The mailing list's signup ({"command":"signup","email":...}): a new address is listed and waits for the confirmation
        // mail (pending_verification), an address already listed is subscribed (no mail is sent here: sending it again confirms
        // it), a malformed request or address is an error.
        string SignUp(string json)
        {
            string email = null;
            try
            {
                using (JsonDocument request = JsonDocument.Parse(json ?? ""))
                    if (request.RootElement.GetProperty("command").GetString() == "signup") email = request.RootElement.GetProperty("email").GetString();
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException) { }
            string response = "error";
            if (email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                lock (this)
                {
                    string list = Path.Combine(_root, "mailinglist.txt");
                    bool listed = File.Exists(list) && File.ReadAllLines(list).Contains(email, StringComparer.OrdinalIgnoreCase);
                    if (!listed) File.AppendAllLines(list, new[] { email });
                    response = listed ? "subscribed" : "pending_verification";
                }
            return "{\"response\":\"" + response + "\",\"specialReward\":\"\"}";
        }

        string FindFile(string path)
        {
            string full = Path.GetFullPath(Path.Combine(_root, path.TrimStart('/')));
            if (full != _root && !full.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return null;
            if (File.Exists(full)) return full;
            if (!Directory.Exists(full)) return null;
            foreach (string index in new[] { "index.html", "index.json", "index.txt" })
            {
                string candidate = Path.Combine(full, index);
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".html": return "text/html";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }
    }
}
