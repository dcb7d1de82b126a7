using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TCPImg;
using Xunit;

namespace BDS2.Tests
{
    public class TcpTests
    {
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        internal static void WaitForPort(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static TcpClient Connect(int port, out BinaryReader reader, out BinaryWriter writer)
        {
            TcpClient client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
            reader = new BinaryReader(client.GetStream(), Encoding.UTF8);
            writer = new BinaryWriter(client.GetStream(), Encoding.UTF8);
            return client;
        }

        [Fact]
        public void BotMessageGetsTheHandlersReply()
        {
            int port = FreePort();
            new TCPMeg(info => info == "服务器状态" ? "服务器运行中\n当前玩家数量: 2" : info == "silent" ? null : "发送成功", port);
            using (Connect(port, out BinaryReader reader, out BinaryWriter writer))
            {
                writer.Write("服务器状态");
                Assert.Equal("服务器运行中\n当前玩家数量: 2", reader.ReadString());
                // No reply is sent for null, so the next answer read is for the next message.
                writer.Write("silent");
                writer.Write("[YuukaPanelMessage]hi");
                Assert.Equal("发送成功", reader.ReadString());
            }
        }

        [Fact]
        public void SendMegReachesConnectedBots()
        {
            int port = FreePort();
            TCPMeg tcp = new TCPMeg(info => null, port);
            tcp.SendMeg = "nobody is connected";
            using (Connect(port, out BinaryReader reader, out BinaryWriter writer))
            {
                for (int i = 0; i < 50; i++)
                {
                    tcp.SendMeg = "服务器启动成功";
                    if (((NetworkStream)reader.BaseStream).DataAvailable) break;
                    Thread.Sleep(100);
                }
                Assert.Equal("服务器启动成功", reader.ReadString());
            }
        }

        [Fact]
        public void PortAlreadyTakenThrowsSocketException()
        {
            int port = FreePort();
            new TCPMeg(info => null, port);
            Assert.Throws<SocketException>(() => new TCPMeg(info => null, port));
        }
    }
}
