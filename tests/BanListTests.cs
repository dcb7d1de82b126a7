using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DraneTra;
using Xunit;

namespace BDS2.Tests
{
    public class BanListTests
    {
        [Fact]
        public void LevelComesFromTheBanListServer()
        {
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "Steve=3", "A&B =?#x=2" });
            int port = TcpTests.FreePort();
            new Thread(() => BanList.Program.Main(new[] { port.ToString(), list })) { IsBackground = true }.Start();
            TcpTests.WaitForPort(port);
            IWebProxy before = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                Assert.Equal(2, ReachPlayer.GetPlayerBlackLevel("Steve"));
                Assert.Equal(-1, ReachPlayer.GetPlayerBlackLevel("Alex"));
                Assert.Equal(1, ReachPlayer.GetPlayerBlackLevel("A&B =?#x"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }
        }
    }
}
