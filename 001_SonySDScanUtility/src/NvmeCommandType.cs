namespace Sony.SDScanUtility
{
    /// <summary>
    /// The NVMe step that failed; NvmPassThrough ORs it into the top byte of a result and reads it
    /// back through the mask 0xFF000000.
    /// </summary>
    public enum NvmeCommandType : ulong
    {
        None = 0x00000000,
        OpenDrive = 0x01000000,
        Identify = 0x02000000,
        GetLogPage = 0x03000000,
        CloseDrive = 0x04000000,
        Others = 0x05000000,
    }
}
