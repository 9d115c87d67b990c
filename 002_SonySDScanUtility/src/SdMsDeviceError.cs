/*
 * Defines error categories and ulong-backed error reason codes. Success is 1, and the other
 * reasons run up one by one to 0x18, covering handle, volume lock and extent calls, read, write
 * and seek calls, and SCSI and NVMe steps. Unknown sits apart, near the top of the ulong range.
 */
namespace Sony.SDScanUtility
{
    public enum ErrorCategory
    {
        Update,
    }

    /// <summary>
    /// Each member has an explicit value, so adding or reordering members does not change existing
    /// codes.
    /// </summary>
    public enum ErrorReason : ulong
    {
        Success = 0x00000001,
        CreateFileV = 0x00000002,
        CreateFileP = 0x00000003,
        CloseHandleV = 0x00000004,
        CloseHandleP = 0x00000005,
        DeviceIoControl_FSCTL_LOCK_VOLUME_V = 0x00000006,
        DeviceIoControl_FSCTL_UNLOCK_VOLUME_V = 0x00000007,
        DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_1 = 0x00000008,
        DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_2 = 0x00000009,
        ReadFile = 0x0000000A,
        WriteFile = 0x0000000B,
        SetFilePointerEx = 0x0000000C,
        GetVolumeNameForVolumeMountPoint = 0x0000000D,
        DeviceNumberUnmatch = 0x0000000E,
        ScsiWin32ApiError = 0x0000000F,
        ScsiSenseKeyNotZero = 0x00000010,
        ScsiParameterEtc = 0x00000011,
        ScsiCanNotOpenDrive = 0x00000012,
        ScsiCanNotAllocateMemory = 0x00000013,
        NvmeOpenDrive = 0x00000014,
        NvmeIdentify = 0x00000015,
        NvmeGetLogPage = 0x00000016,
        NvmeCloseDrive = 0x00000017,
        NvmeOthers = 0x00000018,
        Unknown = 0xFFFFFFFFFFFFFFFE,
    }
}
