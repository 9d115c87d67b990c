/*
 * Holds the fixed text of every trace message the service writes, as string constants grouped by
 * the class that logs them. Callers pass a constant to TraceLib either alone or with extra values
 * such as the command number, reason or error code. Because they are const, each value is copied
 * into the calling code when it is compiled, so a changed text only appears in code built against
 * it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// トレースログの文字列を定義するクラス
    /// </summary>
    internal class TraceStringService
    {
        /// <summary>
        /// Service lifecycle messages; the OnStart and OnStop texts are logged at entry, at exit
        /// and on the exception path just before the exception is rethrown.
        /// </summary>
        public const string OnStart_Start = "OnStart Start.";
        public const string OnStart_End = "OnStart End.";
        public const string OnStart_Exception = "OnStart Exception.";

        public const string OnStop_Start = "OnStop Start.";
        public const string OnStop_End = "OnStop End.";
        public const string OnStop_Exception = "OnStop Exception.";

        /// <summary>
        /// OnCustomCommand_Start is joined to the command number with +, so code 130 logs as
        /// "OnCustomCommand Start.130" with no separator.
        /// </summary>
        public const string OnCustomCommand_Start = "OnCustomCommand Start.";
        public const string OnCustomCommand_End = "OnCustomCommand End.";
        public const string OnCustomCommand_Exception = "OnCustomCommand Exception.";

        /// <summary>
        /// Logged step by step while UsageRightsLib.Create builds the mutex; the _NG text marks the
        /// case where the mutex already existed and startup fails.
        /// </summary>
        public const string UsageRightsLib_Create_Start = "UsageRightsLib Start";
        public const string UsageRightsLib_Create_MutexSecurity = "UsageRightsLib MutexSecurity OK.";
        public const string UsageRightsLib_Create_MutexAccessRule = "UsageRightsLib MutexAccessRule OK.";
        public const string UsageRightsLib_Create_Mutex = "UsageRightsLib Mutex OK.";
        public const string UsageRightsLib_Create_Mutex_NG = "UsageRightsLib Mutex Error.";
        public const string UsageRightsLib_Create_End = "UsageRightsLib End";

        /// <summary>
        /// Each marks one completed stage of MemoryMappedFileLib.Initialize, so the last one logged
        /// shows how far setup got.
        /// </summary>
        public const string MemoryMappedFileLib_InitializeAddAccessRule = "MemoryMappedFileLib AddAccessRule OK.";
        public const string MemoryMappedFileLib_InitializeCreateOrOpen = "MemoryMappedFileLib CreateOrOpen OK.";
        public const string MemoryMappedFileLib_InitializeSetup = "MemoryMappedFileLib Setup OK.";

        /// <summary>
        /// DriveCheck_IsSupport and DriveCheck_ExecuteCmdStart are logged with the command number,
        /// although, unlike the strings ending in " : " below, they carry no separator.
        /// </summary>
        public const string DriveCheck_DriveCheckStart = "DriveCheck Start";
        public const string DriveCheck_DriveCheckEnd = "DriveCheck End";
        public const string DriveCheck_IsSupport = "DriveCheck IsSupport";
        public const string DriveCheck_ExecuteCmdStart = "DriveCheck Execute Start";
        public const string DriveCheck_ExecuteCmdEnd = "DriveCheck Execute End";
        public const string DriveCheck_ExecuteCmdException = "DriveCheck.ExecuteCmd Exception";

        /// <summary>
        /// Strings ending in " : " are logged with extra values: the command and command ID at
        /// execute start, the command at read start, and the reason and last Win32 error at read
        /// end.
        /// </summary>
        public const string SDSignature_SDSignatureStart = "SDSignature Start";
        public const string SDSignature_SDSignatureEnd = "SDSignature End";
        public const string SDSignature_IsSupport = "SDSignature IsSupport";
        public const string SDSignature_ExecuteCmdStart = "SDSignature Execute Start : ";
        public const string SDSignature_ExecuteCmdEnd = "SDSignature Execute End";
        public const string SDSignature_ReadSDSignatureStart = "SDSignature Read Start : ";
        public const string SDSignature_ReadSDSignatureEnd = "SDSignature Read End : ";
        public const string SDSignature_ReadSDSignatureException = "SDSignature Read Exception";
        /// <summary>
        /// Logged when a stop request is seen between sector reads, just before the cancellation is
        /// thrown.
        /// </summary>
        public const string SDSignature_ReadSDSignatureForSonyCancel = "SDSignature Cancel";
        public const string SDSignature_ReadSDSignatureExcOperationCanceledException = "SDSignature OperationCanceledException";
        public const string SDSignature_ReadSDSignatureExcException = "SDSignature ReadExc Exception";

        /// <summary>
        /// Same layout as the SDSignature group, for the NVMe check; the NvmeCommand end message
        /// carries the reason and a last-error value.
        /// </summary>
        public const string NvmPassThrough_NvmPassThroughStart = "NvmPassThrough Start";
        public const string NvmPassThrough_NvmPassThroughEnd = "NvmPassThrough End";
        public const string NvmPassThrough_IsSupport = "NvmPassThrough IsSupport";
        public const string NvmPassThrough_ExecuteCmdStart = "NvmPassThrough Execute Start : ";
        public const string NvmPassThrough_ExecuteCmdEnd = "NvmPassThrough Execute End";
        public const string NvmPassThrough_ExecuteNvmeCommandStart = "NvmPassThrough NvmeCommand Start : ";
        public const string NvmPassThrough_ExecuteNvmeCommandEnd = "NvmPassThrough NvmeCommand End : ";
        public const string NvmPassThrough_ExecuteNvmeCommandException = "NvmPassThrough NvmeCommand Exception";
        public const string NvmPassThrough_ExecuteNvmeCommandInnerOperationCanceledException = "NvmPassThrough OperationCanceledException";
        public const string NvmPassThrough_ExecuteNvmeCommandInnerException = "NvmPassThrough NvmeCommandInner Exception";

        /// <summary>
        /// Same start, end and exception layout for the inquiry check; the InquiryInner texts come
        /// from the method that opens the drive and runs the inquiry.
        /// </summary>
        public const string ScsiInquiry_ScsiInquiryStart = "ScsiInquiry Start";
        public const string ScsiInquiry_ScsiInquiryEnd = "ScsiInquiry End";
        public const string ScsiInquiry_IsSupport = "ScsiInquiry IsSupport";
        public const string ScsiInquiry_ExecuteCmdStart = "ScsiInquiry Execute Start : ";
        public const string ScsiInquiry_ExecuteCmdEnd = "ScsiInquiry Execute End";
        public const string ScsiInquiry_ExecuteInquiryStart = "ScsiInquiry Inquiry Start : ";
        public const string ScsiInquiry_ExecuteInquiryEnd = "ScsiInquiry Inquiry End : ";
        public const string ScsiInquiry_ExecuteInquiryException = "ScsiInquiry Inquiry Exception";
        public const string ScsiInquiry_ExecuteInquiryInnerOperationCanceledException = "ScsiInquiry OperationCanceledException";
        public const string ScsiInquiry_ExecuteInquiryInnerException = "ScsiInquiry InquiryInner Exception";

        /// <summary>
        /// Texts named after Win32 calls: CreateFile, GetVolumeNameForVolumeMountPoint,
        /// CloseHandle, ReadFile, SetFilePointerEx and DeviceIoControl. (V) pairs with the
        /// volume-handle texts and (P) with the physical-drive ones.
        /// </summary>
        public const string SystemAPI_VolumeOpen_Error1 = "SystemAPI CreateFile(V) Error : ";
        public const string SystemAPI_VolumeOpen_Error2 = "SystemAPI GetVolumeNameForVolumeMountPoint Error : ";

        public const string SystemAPI_PhysicalDriveOpen_Error = "SystemAPI CreateFile(P) Error : ";

        /// <summary>
        /// Two texts for the IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS step, numbered 1 and 2 so the two
        /// failure points can be told apart in the log.
        /// </summary>
        public const string SystemAPI_GetDriveNumberV_Error1 = "SystemAPI IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS1 Error";
        public const string SystemAPI_GetDriveNumberV_Error2 = "SystemAPI IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS2 Error : ";

        public const string SystemAPI_VolumeClose_Error = "SystemAPI CloseHandle(V) Error : ";

        public const string SystemAPI_PhysicalDriveClose_Error = "SystemAPI CloseHandle(P) Error : ";

        public const string SystemAPI_ReadFile_Error = "SystemAPI ReadFile Error : ";

        public const string SystemAPI_SetFilePointerEx_Error = "SystemAPI SetFilePointerEx Error : ";

        public const string SystemAPI_IOCTL_Error = "SystemAPI DeviceIoControl Error : ";

        /// <summary>
        /// Logged from SDScanUtilityService catch blocks that log the error and do not rethrow it.
        /// </summary>
        public const string SDScanUtilityService_DeInitialize_Error = "DeInitialize failed";
        public const string SDScanUtilityService_ForcedStop_Error = "Forced stop failed.";
        public const string SDScanUtilityService_WorkerThreadForCustomCommand_Error = "CustomCommand was failed.";
    }
}
