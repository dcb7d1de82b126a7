using System;
using System.IO;
using System.Threading;
using Authorization;
using Xunit;

namespace BDS2.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void KeyWrittenToTheLicenceFileReadsBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(BackStage.WriteAuthorizationFile(file, "KEY-授权-0001"));
            Assert.True(BackStage.ReadAuthorizationFile(file, out string key));
            Assert.Equal("KEY-授权-0001", key);
        }

        [Fact]
        public void MissingOrCorruptLicenceFileGivesFalse()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.False(BackStage.ReadAuthorizationFile(file, out string key));
            Assert.Null(key);
            File.WriteAllText(file, "not a licence");
            Assert.False(BackStage.ReadAuthorizationFile(file, out key));
        }

        [Fact]
        public void TransportTextDecryptsWithinTheMinuteAndIsOverTimeLater()
        {
            Assert.Equal("key=值 1", Taowa.Decrypt(Taowa.Encrypt("key=值 1")));

            // A stamp two minutes back needs a minute past 1 to be written without wrapping.
            while (DateTime.UtcNow.Minute < 2 || DateTime.UtcNow.Second > 55) Thread.Sleep(1000);
            string plain = BackStage.BinaryToString(Taowa.Encrypt("key"));
            string stamp = (DateTime.UtcNow.Minute - 2).ToString().PadLeft(2, '0');
            string old = BackStage.StringToBinary(plain.Substring(0, plain.Length - 2) + stamp);
            Assert.Equal("OverTime", Taowa.Decrypt(old));
        }
    }
}
