/*
 * Runs the service's drive checks through its shared memory map, backed by fixture files in an E:
 * folder. The fixture files hold the device data: inquiry, identify, SMART and 32 sectors. Check
 * clears every area, writes a version and command ID, sends the drive's custom command and polls
 * the result area, and Reason and Win32Error then decode the first two result words. Deleting one
 * fixture file or naming another drive makes the matching step fail. One test instead reads a
 * sector through SystemAPIWrapper after writing past 4 GiB.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using Sony.SDScanUtility;
using Xunit;

namespace ServiceTests
{
    /// <summary>
    /// A drive check as the GUI sends it: the command ID into the command area, a cleared result
    /// area, the drive's custom command, then the result area polled until it is written.
    /// </summary>
    public class DriveCheckTests : IDisposable
    {
        private const int DriveE = 133;

        public DriveCheckTests()
        {
            Directory.CreateDirectory("E:");
            // Each fixture has a recognisable pattern: the inquiry bytes count 0 to 95, identify
            // is all 0x11, SMART all 0x22, and each 512-byte sector of the sectors file holds its
            // own index.
            File.WriteAllBytes("E:/inquiry", Enumerable.Range(0, 96).Select(i => (byte)i).ToArray());
            File.WriteAllBytes("E:/identify", Enumerable.Repeat((byte)0x11, 4096).ToArray());
            File.WriteAllBytes("E:/smart", Enumerable.Repeat((byte)0x22, 512).ToArray());
            File.WriteAllBytes("E:/sectors", Enumerable.Range(0, 32 * 512).Select(i => (byte)(i / 512)).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete("E:", true);
        }

        private static byte[][] Check(int command, ulong commandID, ulong version = 0)
        {
            using (MemoryMappedFile map = MemoryMappedFile.OpenExisting(MemoryMappedFileInfo.MemoryMappedFileName))
            {
                MemoryMappedViewAccessor[] views = MemoryMappedFileInfo.DataAreaList.Select(area => map.CreateViewAccessor(area.Offset, area.Size)).ToArray();
                foreach (MemoryMappedViewAccessor view in views)
                {
                    // Zeroing first lets the poll below treat any nonzero result byte as the
                    // service's answer.
                    view.WriteArray(0, new byte[4096], 0, 4096);
                }
                // The first parameter area carries the version in bytes 0 to 7 and the command ID
                // in bytes 8 to 15; a version other than 0 is refused, as AnotherVersionIsRefused
                // shows.
                views[MemoryMappedFileInfo.MboxDataArea_CommandParam1].WriteArray(0, BitConverter.GetBytes(version), 0, 8);
                views[MemoryMappedFileInfo.MboxDataArea_CommandParam1].WriteArray(8, BitConverter.GetBytes(commandID), 0, 8);

                HostedService.Instance.CustomCommand(command);

                byte[][] areas = views.Select(view => new byte[4096]).ToArray();
                // The loop makes up to 50 reads 100 ms apart, about five seconds in all; if the
                // result stays zero, the zeroed areas are returned and the assertions fail.
                for (int i = 0; i < 50 && areas[MemoryMappedFileInfo.MboxDataArea_ResultOffset].All(b => b == 0); i++)
                {
                    Thread.Sleep(100);
                    for (int area = 0; area < views.Length; area++)
                    {
                        views[area].ReadArray(0, areas[area], 0, 4096);
                    }
                }
                return areas;
            }
        }

        private static ErrorReason Reason(byte[][] areas)
        {
            // The first eight result bytes are read as the ErrorReason, and Win32Error below reads
            // the next eight.
            return (ErrorReason)BitConverter.ToUInt64(areas[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 0);
        }

        private static ulong Win32Error(byte[][] areas)
        {
            return BitConverter.ToUInt64(areas[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 8);
        }

        [Fact]
        public void ChecksPutTheDeviceDataIntoTheMap()
        {
            // Command ID 3 copies the 96 inquiry bytes to the start of the ID area.
            byte[][] inquiry = Check(DriveE, 3);
            Assert.Equal(ErrorReason.Success, Reason(inquiry));
            Assert.Equal(Enumerable.Range(0, 96).Select(i => (byte)i), inquiry[MemoryMappedFileInfo.MboxDataArea_IDDataOffset].Take(96));

            // Command ID 2 fills the whole ID area from identify and the first 512 SMART bytes
            // from smart.
            byte[][] nvme = Check(DriveE, 2);
            Assert.Equal(ErrorReason.Success, Reason(nvme));
            Assert.All(nvme[MemoryMappedFileInfo.MboxDataArea_IDDataOffset], b => Assert.Equal(0x11, b));
            Assert.All(nvme[MemoryMappedFileInfo.MboxDataArea_SMARTDataOffset].Take(512), b => Assert.Equal(0x22, b));

            // The signature read goes through sectors 19, 4, 26 and 2; the last read stays.
            byte[][] signature = Check(DriveE, 1);
            Assert.Equal(ErrorReason.Success, Reason(signature));
            Assert.All(signature[MemoryMappedFileInfo.MboxDataArea_IDDataOffset].Take(512), b => Assert.Equal(2, b));
        }

        [Fact]
        public void AnotherVersionIsRefused()
        {
            byte[][] areas = Check(DriveE, 3, 1);

            Assert.All(areas[MemoryMappedFileInfo.MboxDataArea_ResultOffset], b => Assert.Equal(MemoryMappedFileInfo.MboxData_Result_NG, b));
        }

        [Fact]
        public void ReadsAPageBeyondFourGiB()
        {
            using (FileStream sectors = new FileStream("E:/sectors", FileMode.Open))
            {
                // Seeking past the end of the 16 KiB file and writing grows it, so one 512-byte
                // run of 7s sits just past 4 GiB.
                sectors.Seek(0x100000000L + 512, SeekOrigin.Begin);
                sectors.Write(Enumerable.Repeat((byte)7, 512).ToArray(), 0, 512);
            }
            SystemAPIWrapper wrapper = new SystemAPIWrapper();
            byte[] page = new byte[512];

            wrapper.Open(SystemAPIInfo.VolumeUNCStringHeader + "E:");
            // Sector 0x800001 times 512 bytes is 0x100000200, the offset written above, so the
            // read fails unless the offset is carried past 32 bits.
            wrapper.SeekRead(0x800001, 1, page, 512);
            wrapper.Close();

            Assert.All(page, b => Assert.Equal(7, b));
        }

        [Theory]
        [InlineData(3, ErrorReason.ScsiCanNotOpenDrive, 0)]
        [InlineData(2, ErrorReason.NvmeOpenDrive, 0)]
        [InlineData(1, ErrorReason.GetVolumeNameForVolumeMountPoint, 2)]
        public void MissingDriveGivesTheStepThatFailed(ulong commandID, ErrorReason reason, ulong win32Error)
        {
            // No fixture folder exists for the drive one past DriveE, so each command fails at its
            // open step.
            byte[][] areas = Check(DriveE + 1, commandID);

            Assert.Equal(reason, Reason(areas));
            Assert.Equal(win32Error, Win32Error(areas));
        }

        [Theory]
        [InlineData(3, "inquiry", ErrorReason.ScsiSenseKeyNotZero, 5)]
        [InlineData(2, "identify", ErrorReason.NvmeIdentify, 5)]
        [InlineData(2, "smart", ErrorReason.NvmeGetLogPage, 5)]
        [InlineData(1, "sectors", ErrorReason.ReadFile, 21)]
        public void MissingDataGivesTheStepThatFailed(ulong commandID, string file, ErrorReason reason, ulong win32Error)
        {
            // Removing only the file that one step reads makes that step fail while the drive
            // still opens.
            File.Delete("E:/" + file);

            byte[][] areas = Check(DriveE, commandID);

            Assert.Equal(reason, Reason(areas));
            Assert.Equal(win32Error, Win32Error(areas));
        }
    }
}
