/*
 * Declares native calls into a pass-through library that open a drive by letter, run identify,
 * log-page and SCSI inquiry queries on it, and close it again. It also declares the constants that
 * lay out a shared memory-mapped mailbox. OpenDrive returns a byte id that the query calls take
 * and CloseDriveS releases. Each managed query overload allocates an unmanaged buffer and calls
 * the native function. It copies data into the caller's array only when the result is zero, and it
 * frees the buffer in a finally block. The mailbox is five 0x1000-byte areas laid back to back,
 * indexed like the CommandBase DataArea constants.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sony.SDScanUtility
{
    class NvmPassThroughWrapper
    {
        /// <summary>
        /// Result codes of the native calls; the managed wrappers treat only 0, NVM_PT_NO_ERROR, as
        /// success.
        /// </summary>
        public const int NVM_PT_NO_ERROR = 0x00000000;
        public const int NVM_PT_WIN_API_ERROR = 0x01000000;
        public const int NVM_PT_SENSE_KEY_ERROR = 0x02000000;
        public const int NVM_PT_PARAMETER_ERROR = 0x03000000;
        public const uint NVM_PT_SYSTEM_ERROR = 0xff000000;
        /// <summary>
        /// CloseDriveS treats this id as no open drive and skips the native close.
        /// </summary>
        public const byte INVALID_DRIVE_ID = 255;

        private const byte IDN_CNS_CONTROLLER_DS = 0x01;        // Identify Conroller Data Structure

        private const byte LOG_ID_SMART_HEALTH_INFORMATION = 0x02;          // SMART / Health Information

        /// <summary>
        /// Returns the byte id that the other native calls take; driveLock is passed straight
        /// through to the native side.
        /// </summary>
        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        public static extern byte OpenDrive(UInt16 cDriveLetter, [MarshalAs(UnmanagedType.Bool)] bool driveLock);

        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        static extern void CloseDrive(Byte id);

        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        public static extern UInt32 NvmSetSmart(Byte id, UInt16 specificAvailableSpare, Byte specificPercentageUsed, [MarshalAs(UnmanagedType.Bool)] bool enableSmartManualMode);

        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        static extern UInt32 NvmIdentify(Byte id, UInt32 nsid, UInt16 cntid, Byte cns, IntPtr pBuffer, UInt16 bufferSize);

        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        public static extern UInt32 NvmGetLogPage(Byte id, UInt32 nsid, Byte lid, Byte lsp, [MarshalAs(UnmanagedType.Bool)] bool rae, UInt16 numdl, UInt16 numdu, UInt32 lpol, UInt32 lpou, IntPtr pBuffer, UInt16 bufferSize);

        [DllImport("NvmPassThroughLib.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        public static extern UInt32 ScsiInquiry(Byte id, [MarshalAs(UnmanagedType.Bool)] bool evpd, Byte pageCode, IntPtr pBuffer, UInt16 bufferSize);


        /// <summary>
        /// Closes a drive id unless it is INVALID_DRIVE_ID, so callers can pass an id without
        /// checking it first.
        /// </summary>
        public static void CloseDriveS(Byte id)
        {
            if (id != INVALID_DRIVE_ID)
            {
                CloseDrive(id);
            }
        }

        /// <summary>
        /// Runs the controller identify query into a 0x1000-byte unmanaged buffer. On a zero result
        /// it copies the first min(0x1000, pBuffer.Length) bytes, so a 512-byte pBuffer gets the
        /// first 512. On a nonzero result pBuffer is left as it was and the code is returned.
        /// </summary>
        public static UInt32 NvmIdentify(Byte id, Byte[] pBuffer)
        {
            // The finally block frees this memory on every path, including when the native call or
            // the copy throws.
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * 0x1000);

            try
            {
                UInt32 hr = NvmIdentify(id, 0, 0, IDN_CNS_CONTROLLER_DS, ptr, 0x1000);

                if (hr == 0)
                {
                    Marshal.Copy(ptr, pBuffer, 0, Math.Min(0x1000, pBuffer.Length));
                }
                return hr;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Reads the SMART / health information log page the same way NvmIdentify reads its data: a
        /// 0x1000-byte buffer, copied only on a zero result and cut to pBuffer's length.
        /// </summary>
        public static UInt32 NvmGetLogPage(Byte id, Byte[] pBuffer)
        {
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * 0x1000);

            try
            {
                UInt32 hr = NvmGetLogPage(id, 0xFFFFFFFF, LOG_ID_SMART_HEALTH_INFORMATION, 0, false, 0x7F, 0, 0, 0, ptr, 0x1000);

                if (hr == 0)
                {
                    Marshal.Copy(ptr, pBuffer, 0, Math.Min(0x1000, pBuffer.Length));
                }
                return hr;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Runs a standard SCSI inquiry without a vital product data page into a 96-byte buffer; at
        /// most 96 bytes reach pBuffer.
        /// </summary>
        public static UInt32 ScsiInquiry(Byte id, Byte[] pBuffer)
        {
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * 96);

            try
            {
                UInt32 hr = ScsiInquiry(id, false, 0, ptr, 96);

                if (hr == 0)
                {
                    Marshal.Copy(ptr, pBuffer, 0, Math.Min(96, pBuffer.Length));
                }
                return hr;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }
    }

    /// <summary>
    /// Names and layout of the shared memory-mapped file that is used as a mailbox.
    /// </summary>
    class MemoryMappedFileInfo
    {
        /// <summary>
        /// Same index as CommandBase.DataAreaResultCode.
        /// </summary>
        public const int ResultAreaIndex = 2;

        public const int NotSupportValue = 0xFF;

        public const string MboxName = ServiceConfig.MutexName;
        public const string MemoryMappedFileName = ServiceConfig.MappedFileName;
        /// <summary>
        /// 0x1000 × 5 = 0x5000 bytes, exactly enough for the five data areas.
        /// </summary>
        public const int MemoryMappedFileSize = MemoryMappedFileConfig.DataAreaTotalSize;

        /// <summary>
        /// Indexes into DataAreaList, the same as the CommandBase DataArea constants.
        /// </summary>
        public const int MboxDataArea_CommandParam1 = CommandBase.DataAreaCmdPram;
        public const int MboxDataArea_ResultOffset = CommandBase.DataAreaResultCode;
        public const int MboxDataArea_IDDataOffset = CommandBase.DataAreaResultData;
        public const int MboxDataArea_SMARTDataOffset = CommandBase.DataAreaResultDataSub;

        /// <summary>
        /// Fills the result area on failure; it must not be 0, since the GUI waits for the result
        /// area to stop being all zero.
        /// </summary>
        public const byte MboxData_Result_NG = NotSupportValue;

        /// <summary>
        /// The five areas follow CommandBase index order: 0 at 0x0000, 1 at 0x1000, 2 at 0x2000, 3
        /// at 0x3000 and 4 at 0x4000, each 0x1000 bytes long.
        /// </summary>
        public static readonly DataArea[] DataAreaList = new DataArea[]
            {
                    new DataArea (MemoryMappedFileConfig.DataArea1Size,MemoryMappedFileConfig.DataArea1Offset),
                    new DataArea (MemoryMappedFileConfig.DataArea2Size,MemoryMappedFileConfig.DataArea2Offset),
                    new DataArea (MemoryMappedFileConfig.DataArea3Size,MemoryMappedFileConfig.DataArea3Offset),
                    new DataArea (MemoryMappedFileConfig.DataArea4Size,MemoryMappedFileConfig.DataArea4Offset),
                    new DataArea (MemoryMappedFileConfig.DataArea5Size,MemoryMappedFileConfig.DataArea5Offset),
            };

        public struct DataArea
        {
            public int Size;
            public int Offset;
            public DataArea(int size, int offset)
            {
                this.Size = size;
                this.Offset = offset;
            }
        }
    }

    class DriveCheckCommandInfo
    {
        public const ulong SupportMinVersion = ulong.MinValue;
        public const ulong SupportMaxVersion = ulong.MinValue;
        /// <summary>
        /// Has the same value, 1, as ReadSDSigunatureCommandInfo.CommandIDReadSDSignature, but is
        /// typed as UInt64.
        /// </summary>
        public const UInt64 CommandIDReadSDSigunature = 1;

        /// <summary>
        /// The fields sit 8 bytes apart, which fits the 64-bit version and command ID types.
        /// </summary>
        public const int Data1OffsetVersion = 0;
        public const int Data1OffsetCommandID = 8;

    }

    /// <summary>
    /// Each offset is the previous offset plus the previous size, so the areas sit back to back and
    /// changing one size shifts every later area.
    /// </summary>
    class MemoryMappedFileConfig
    {
        public const int DataAreaSize = 0x1000;
        public const int DataArea1Size = 0x1000;
        public const int DataArea2Size = 0x1000;
        public const int DataArea3Size = 0x1000;
        public const int DataArea4Size = 0x1000;
        public const int DataArea5Size = 0x1000;

        /// <summary>
        /// The total uses DataAreaSize for all five areas, so it matches the offsets only while
        /// every DataAreaNSize equals DataAreaSize.
        /// </summary>
        public const int DataAreaTotalSize = DataAreaSize * 5;

        public const int DataArea1Offset = 0;
        public const int DataArea2Offset = DataArea1Offset + DataArea1Size;
        public const int DataArea3Offset = DataArea2Offset + DataArea2Size;
        public const int DataArea4Offset = DataArea3Offset + DataArea3Size;
        public const int DataArea5Offset = DataArea4Offset + DataArea4Size;
    }
    /// <summary>
    /// Sizes and byte offsets inside the result areas of the read-signature command.
    /// </summary>
    class ReadSDSigunatureCommandInfo
    {
        public const int CommandIDReadSDSignature = 1;

        public const int ResultCodeSize = 1;
        public const int LengthSignatureData = 80;
        public const int LengthCharacterCode = 16;
        public const string CharacterCode = "SDZ FOR SONY " + "V03";

        public const int Data3OffsetResult = 0;
        public const int Data3OffsetCode = 8;

        /// <summary>
        /// Offsets within the result-data area: a 16-byte character code at 0, life information at
        /// 16 and 24, and the spare block rate at 84.
        /// </summary>
        public const int Data4OffsetCharacterCode = 0;
        public const int Data4OffsetLifeInformation1 = 16;
        public const int Data4OffsetLifeInformation2 = 24;
        public const int Data4OffsetSpareBlockRate = 84;

        /// <summary>
        /// The product name occupies bytes 192 to 207.
        /// </summary>
        public const int Data4OffsetProductName = 192;
        public const int Data4SizeProductName = 16;

    }

    class ServiceConfig
    {
        /// <summary>
        /// The Global\ prefix puts the mutex and the mapping in the machine-wide kernel namespace,
        /// so processes in different sessions open the same objects.
        /// </summary>
        public const string MutexName = @"Global\SonySDScanUtilityHelperMutex";

        public const string MappedFileName = @"Global\SonySDScanUtilityHelperMappedFile";

        public const string Description = "Memory card will be checked. Media Scan Utility cannot be used unless this service is running.";
        public const string DisplayName = "Sony Media Scan Utility Application Helper";
        public const string ServiceName = "MediaScanUtilityHelper";
    }
}
