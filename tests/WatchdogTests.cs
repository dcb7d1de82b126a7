using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BDS2.Tests
{
    public class WatchdogTests
    {
        [Fact]
        public void PanelIsStartedAgainWhenItsProcessEnds()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Processinspection.exe"), Path.Combine(dir, "Processinspection.exe"));
            string panel = Path.Combine(dir, "syrotor.exe");
            File.WriteAllText(panel, "#!/bin/sh\ntouch \"$(dirname \"$0\")/mark\"\n");
            Process.Start("chmod", "+x \"" + panel + "\"").WaitForExit();

            Process watched = Process.Start(new ProcessStartInfo("sleep", "2") { UseShellExecute = false });
            Process watchdog = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Processinspection.exe") + "\" " + watched.Id) { UseShellExecute = false });

            Assert.True(watchdog.WaitForExit(30000));
            Assert.True(watched.HasExited);
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "mark")); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(dir, "mark")));
        }
    }
}
