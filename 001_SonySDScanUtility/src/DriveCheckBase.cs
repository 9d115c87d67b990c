/*
 * Abstract drive-check handler over the shared byte areas that selects work by a 64-bit command
 * ID. Subclasses can read StopRequest, but outside code can only set it.
 */
namespace Sony.SDScanUtility
{
    public abstract class DriveCheckBase : CommandBase
    {
        public abstract bool StopRequest
        {
            protected get;
            set;
        }

        public abstract bool IsSupport(ulong commandID);

        public abstract void ExecuteCmd(int command, ulong commandID);

        public DriveCheckBase(byte[][] fileDataList)
            : base(fileDataList)
        {

        }
    }
}
