namespace Sony.SDScanUtility
{
    /// <summary>
    /// デバイスアクセスコマンド 情報
    /// </summary>
    class DriveCheckInfo
    {
        public class CommandInfo
        {
            /// <summary>
            /// Command IDs that the service's drive checks accept.
            /// </summary>
            public enum DriveCheckType : uint
            {
                NVMe = 2,
                SCSI = 3,
            }

            ///////////////////////////////
            // SCSI standard inquiry data
            ///////////////////////////////
            /// <summary>Vendor identification: 8 bytes at byte 8</summary>
            public const int Data2OffsetSignature = 8;
            public const int Data2SizeSignature = 8;
            /// <summary>Product identification: 16 bytes at byte 16</summary>
            public const int Data2OffsetProductName = 16;
            public const int Data2SizeProductName = 16;

            ///////////////////////////////
            // NVMe identify controller data
            ///////////////////////////////
            /// <summary>PCI subsystem vendor ID: low byte 2, high byte 3</summary>
            public const int Data2OffsetLsbSubsystemVendorID = 2;
            public const int Data2OffsetMsbSubsystemVendorID = 3;
        }
    }
}
