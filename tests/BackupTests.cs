using System;
using System.Diagnostics;
using System.IO;
using syrotor.Cs;
using Xunit;

namespace BDS2.Tests
{
    public class BackupTests
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        // The panel's own base folder ends in a separator, as HotBDU's paths expect; the test
        // runner's does not, so the backup runs in a domain set up the panel's way.
        private static BackUpRunning HotBackUPAsThePanel()
        {
            AppDomain panel = AppDomain.CreateDomain("panel", null, new AppDomainSetup { ApplicationBase = Base + Path.DirectorySeparatorChar });
            try
            {
                panel.DoCallBack(() =>
                {
                    BackUpRunning run = HotBDU.HotBackUP();
                    AppDomain.CurrentDomain.SetData("status", run.status);
                    AppDomain.CurrentDomain.SetData("e", run.e);
                });
                return new BackUpRunning { status = (bool)panel.GetData("status"), e = (Exception)panel.GetData("e") };
            }
            finally
            {
                AppDomain.Unload(panel);
            }
        }

        private static string Run(string file, string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void HotBackupArchivesTheWorldsAndEmptiesTheScratchFolder()
        {
            foreach (string dir in new[] { ".bds", ".world", ".temfile", ".ModDll" })
                if (Directory.Exists(Path.Combine(Base, dir))) Directory.Delete(Path.Combine(Base, dir), true);

            // With no worlds folder the copy fails and the failure comes back, not thrown.
            BackUpRunning missing = HotBackUPAsThePanel();
            Assert.False(missing.status);
            Assert.IsAssignableFrom<IOException>(missing.e);

            Directory.CreateDirectory(Path.Combine(Base, ".bds", "worlds", "Bedrock level", "db"));
            File.WriteAllText(Path.Combine(Base, ".bds", "worlds", "Bedrock level", "levelname.txt"), "Bedrock level");
            File.WriteAllText(Path.Combine(Base, ".bds", "worlds", "Bedrock level", "db", "CURRENT"), "MANIFEST-000001");
            Directory.CreateDirectory(Path.Combine(Base, ".world"));
            Directory.CreateDirectory(Path.Combine(Base, ".ModDll"));
            string sevenZip = Path.Combine(Base, ".ModDll", "7z.exe");
            File.Copy(Path.Combine(Base, "stubs", "7z.exe"), sevenZip);
            Run("chmod", "+x \"" + sevenZip + "\"");

            BackUpRunning run = HotBackUPAsThePanel();

            Assert.True(run.status, run.e.ToString());
            string[] archives = Directory.GetFiles(Path.Combine(Base, ".world"), "*.7z");
            Assert.Single(archives);
            string listing = Run("7z", "l \"" + archives[0] + "\"");
            Assert.Contains("worlds/Bedrock level/levelname.txt", listing);
            Assert.Contains("worlds/Bedrock level/db/CURRENT", listing);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Base, ".temfile")));
        }
    }
}
