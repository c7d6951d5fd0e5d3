// Stand-in for the game's web services (settings site, MixPanel, geo-ip, mailing list): files for GET, small fixed answers otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    // A plain TCP loop rather than HttpListener: HttpListener rejects the Host names the game's URLs carry (GAME_HOSTS maps them here).
    public class StandInServer
    {
        public const string SignupResponse = "{\"response\":\"subscribed\",\"specialReward\":\"\"}";
        public const string TrackResponse = "1";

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
                    byte[] body = new byte[contentLength];
                    for (int read = 0; read < contentLength; )
                    {
                        int n = stream.Read(body, read, contentLength - read);
                        if (n <= 0) break;
                        read += n;
                    }

                    int status;
                    string contentType;
                    byte[] content = Answer(requestLine[0], requestLine[1], out status, out contentType);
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

        byte[] Answer(string method, string target, out int status, out string contentType)
        {
            status = 200;
            contentType = "text/plain";
            if (method == "POST")
            {
                contentType = "application/json";
                return Encoding.UTF8.GetBytes(SignupResponse);
            }
            if (method != "GET" && method != "HEAD")
            {
                status = 405;
                return new byte[0];
            }
            int query = target.IndexOf('?');
            string path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query));
            string file = FindFile(path);
            if (file != null)
            {
                contentType = ContentType(file);
                return File.ReadAllBytes(file);
            }
            if (path.StartsWith("/track", StringComparison.Ordinal)) return Encoding.UTF8.GetBytes(TrackResponse);
            status = 404;
            return new byte[0];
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
