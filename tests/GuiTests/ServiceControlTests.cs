using System;
using System.Linq;
using Sony.SDScanUtility;
using Xunit;

#pragma warning disable CS0618 // ServiceIFBase's calls for testing

namespace GuiTests
{
    [Collection(App.Name)]
    public class ServiceControlTests
    {
        public ServiceControlTests(App app)
        {
        }

        [Fact]
        public void CommandReachesTheHostedServiceAndItsResultComesBack()
        {
            MediaInformationData data = new MediaInformationData();

            // Q: does not exist, yet the command itself succeeds; the failure comes back as a
            // specific error reason in data.
            Assert.Equal(ServiceIF.SendCmdStutus.OK, ServiceIF.Instance.GetScsiInquiry("Q:", data, 10));
            Assert.NotEqual(ErrorReason.Unknown, data.Status);
        }

        [Fact]
        public void TestCallsStopStartAndCommandTheHostedService()
        {
            Assert.Equal("Running", ServiceIFBase.TestGetServiceStatus());
            ServiceIFBase.TestServiceStop();
            Assert.Equal("Stopped", ServiceIFBase.TestGetServiceStatus());
            // Start afterwards puts the service back to Running for the tests that follow in the
            // collection.
            Assert.False(ServiceIF.Instance.IsServiceEnabled());
            ServiceIFBase.TestServiceStart();
            Assert.Equal("Running", ServiceIFBase.TestGetServiceStatus());

            // A drive check of an unsupported drive number leaves the service's NG mark.
            byte[] result = null;
            // The callback copies the first result buffer out, so its first byte can be checked.
            Assert.Equal(0, ServiceIF.Instance.TestSendCmdCore(100, 10, o => new byte[16], null, null, null, (byte[] d1, byte[] d2, byte[] d3, out object o) => { result = d1; o = null; }, null));
            Assert.Equal(0xFF, result[0]);

            // A second command buffer leaves the first as it was: an inquiry of the absent drive Q:.
            byte[] inquiry = new byte[16];
            inquiry[8] = 3;
            // The third delegate supplies a second buffer of 0xAA bytes. The result's first eight
            // bytes must still decode as the drive-open error.
            Assert.Equal(0, ServiceIF.Instance.TestSendCmdCore(128 + 17, 10, o => inquiry, null, o => Enumerable.Repeat((byte)0xAA, 16).ToArray(), null, (byte[] d1, byte[] d2, byte[] d3, out object o) => { result = d1; o = null; }, null));
            Assert.Equal(ErrorReason.ScsiCanNotOpenDrive, (ErrorReason)BitConverter.ToUInt64(result, 0));
        }
    }
}
