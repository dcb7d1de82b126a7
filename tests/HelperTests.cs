using System.IO;
using syrotor.Cs;
using Xunit;

namespace BDS2.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ServerPortComesFromTheServerPortLine()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "server-name=Dedicated Server", "server-port=19133", "server-portv6=19134" });
            Assert.Equal(19133, BrainIP.GetBDSPort(file));
            File.WriteAllLines(file, new[] { "server-name=Dedicated Server" });
            Assert.Equal(-1, BrainIP.GetBDSPort(file));
        }

        [Fact]
        public void ExecutableNameFollowsTheServerType()
        {
            Assert.Equal("RoDB.exe", ServerExE.GetName(BDSType.bdx));
            Assert.Equal("RoDB.exe", ServerExE.GetName(BDSType.bdxc));
            Assert.Null(ServerExE.GetName(BDSType.define));
        }

        [Fact]
        public void PanelVersionReachesTheAssembly()
        {
            // MainWindow's update check compares this with the published version.
            Assert.Equal(new System.Version(2, 0, 0, 0), typeof(BrainIP).Assembly.GetName().Version);
        }
    }
}
