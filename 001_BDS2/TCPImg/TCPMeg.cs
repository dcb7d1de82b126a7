using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TCPImg
{
    /// <summary>
    /// 与QQ机器人插件的TCP连接。
    /// Framing: every message, both ways, is one UTF-8 string with a length prefix, as
    /// BinaryWriter.Write(string) writes it and BinaryReader.ReadString reads it (a 7-bit encoded
    /// byte count, then the bytes), so messages may hold line breaks.
    /// </summary>
    public class TCPMeg
    {
        private Func<string, string> handler;
        private TcpListener listener;
        private List<BinaryWriter> clients = new List<BinaryWriter>();

        /// <summary>
        /// Listens on the port on all addresses; a port already taken throws SocketException.
        /// </summary>
        public TCPMeg(Func<string, string> handler, int port)
        {
            this.handler = handler;
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the text to every connected bot; a connection that has closed is dropped.
        /// </summary>
        public string SendMeg
        {
            set
            {
                lock (clients)
                {
                    foreach (BinaryWriter writer in clients.ToArray())
                    {
                        try
                        {
                            writer.Write(value);
                            writer.Flush();
                        }
                        catch (Exception)
                        {
                            clients.Remove(writer);
                        }
                    }
                }
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Receive(client)) { IsBackground = true }.Start();
            }
        }

        private void Receive(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            lock (clients) clients.Add(writer);
            try
            {
                while (true)
                {
                    string reply = handler(reader.ReadString());
                    if (reply == null) continue;
                    lock (clients)
                    {
                        writer.Write(reply);
                        writer.Flush();
                    }
                }
            }
            catch (Exception)
            {
                lock (clients) clients.Remove(writer);
                client.Close();
            }
        }
    }
}
