using System.IO.MemoryMappedFiles;
using System.Linq;
using Sony.SDScanUtility;
using Xunit;

// One service per process, driven from one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceTests
{
    /// <summary>
    /// The service as the service host runs it: constructed once per process (it owns the named
    /// mutex and map), then driven through OnCustomCommand.
    /// </summary>
    public class HostedService : SDScanUtilityService
    {
        public static readonly HostedService Instance = new HostedService();

        public void CustomCommand(int command)
        {
            OnCustomCommand(command);
        }
    }

    public class CustomCommandTests
    {
        private static byte[] ReadArea(int area)
        {
            MemoryMappedFileInfo.DataArea data = MemoryMappedFileInfo.DataAreaList[area];
            byte[] buffer = new byte[data.Size];
            using (MemoryMappedFile map = MemoryMappedFile.OpenExisting(MemoryMappedFileInfo.MemoryMappedFileName))
            using (MemoryMappedViewAccessor view = map.CreateViewAccessor(data.Offset, data.Size))
            {
                view.ReadArray(0, buffer, 0, buffer.Length);
            }
            return buffer;
        }

        [Fact]
        public void UnsupportedDriveNumberLeavesResultNG()
        {
            HostedService.Instance.CustomCommand(100);

            Assert.True(ReadArea(MemoryMappedFileInfo.MboxDataArea_ResultOffset).All(b => b == MemoryMappedFileInfo.MboxData_Result_NG));
        }
    }
}
