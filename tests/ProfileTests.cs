using System.IO;
using syrotor.Cs;
using Xunit;

namespace BDS2.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ValuesWrittenUnderKeysReadBackThroughANewYuuka()
        {
            string file = Path.GetTempFileName();
            Yuuka yuuka = new Yuuka(file);
            yuuka.YuukaWriter("CQPort", 39039);
            yuuka.YuukaWriter("PublicIP", "127.0.0.1");
            yuuka.YuukaWriter("CQPort", 40000);

            Yuuka again = new Yuuka(file);
            Assert.Equal("40000", again.YuukaReader("CQPort"));
            Assert.True(again.YuukaFindKey("PublicIP", out string ip));
            Assert.Equal("127.0.0.1", ip);
            Assert.Equal(2, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void MissingKeyGivesEmptyAndIsNotFound()
        {
            Yuuka yuuka = new Yuuka(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            yuuka.YuukaWriter("Language", 0);
            Assert.Equal("", yuuka.YuukaReader("Server"));
            Assert.False(yuuka.YuukaFindKey("Server", out string info));
            Assert.Equal("", info);
        }
    }
}
