namespace Sony.SDScanUtility
{
    class SystemAPIInfo
    {
        /// <summary>
        /// Prefix of a volume path such as \\.\E:.
        /// </summary>
        public const string VolumeUNCStringHeader = @"\\.\";

        /// <summary>
        /// Error types in the top byte of the NVM_PT_* results of NvmPassThroughWrapper.
        /// </summary>
        public const ulong GetLastErrorEx = NvmPassThroughWrapper.NVM_PT_WIN_API_ERROR;
        public const ulong ScsiSenseKeyNotZero = NvmPassThroughWrapper.NVM_PT_SENSE_KEY_ERROR;
        public const ulong ScsiParameterEtc = NvmPassThroughWrapper.NVM_PT_PARAMETER_ERROR;
    }
}
