/*
 * The private FileBackup is invoked by reflection on a temporary file of 0x80000 bytes. The test
 * checks that the whole file moves to the backup path. It needs no App fixture, so the program is
 * not started.
 */
using System.IO;
using System.Reflection;
using Sony.SDScanUtility;
using Xunit;

namespace GuiTests
{
    public class TraceLogTests
    {
        [Fact]
        public void FullLogBecomesTheFirstBackup()
        {
            string log = Path.GetTempFileName();
            string backup = log + ".bk.txt";
            File.WriteAllBytes(log, new byte[0x80000]);

            typeof(TraceLib).GetMethod("FileBackup", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { log, backup });

            Assert.False(File.Exists(log));
            Assert.Equal(0x80000, new FileInfo(backup).Length);
            File.Delete(backup);
        }
    }
}
