// Stand-in for the cloud ban-list server (outside code that can't be had here). Run it as
// "BanList.exe PORT FILE", FILE holding name=level lines; it answers
// GET /api/banlevel?id=NAME with that name's level, or "false" for a name not on the list.
// Programs reach it as their HTTP proxy (http_proxy=http://127.0.0.1:PORT), so it reads the path
// from absolute request lines as well as plain ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BanList
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> levels = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(args[1], Encoding.UTF8))
            {
                int split = line.LastIndexOf('=');
                if (split > 0) levels[line.Substring(0, split)] = line.Substring(split + 1).Trim();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, Convert.ToInt32(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client, levels)) { IsBackground = true }.Start();
            }
        }

        private static void Answer(TcpClient client, Dictionary<string, string> levels)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string status = "404 Not Found", body = "";
                if (request.Length == 3 && request[0] == "GET")
                {
                    Uri url = new Uri(new Uri("http://localhost/"), request[1]);
                    if (url.AbsolutePath == "/api/banlevel")
                    {
                        string id = "";
                        foreach (string pair in url.Query.TrimStart('?').Split('&'))
                            if (pair.StartsWith("id=")) id = Uri.UnescapeDataString(pair.Substring(3));
                        status = "200 OK";
                        body = levels.TryGetValue(id, out string level) ? level : "false";
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(body);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
