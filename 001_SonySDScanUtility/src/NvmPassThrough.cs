/*
 * Opens a drive by letter, calls NvmIdentify into the ID data area and then NvmGetLogPage into the
 * SMART data area, and reports the outcome in the shared result area; it accepts only command ID
 * 2. ExecuteNvmeCommandInner packs any failure into one value, with a step flag under mask
 * 0xFF000000 and a raw code in the low 24 bits. ExecuteNvmeCommand splits that value, maps the
 * step to a reason and writes the reason and code to the result area.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Sony.SDScanUtility
{
    public class NvmPassThrough : DriveCheckBase
    {
        private bool _StopRequest = false;
        private SystemAPIWrapper SAPIWrapper;

        /// <summary>
        /// Maps the step flag taken from the inner result to the reason written out. A step value
        /// not in this table leaves reason at default(ErrorReason), because TryGetValue overwrites
        /// its out argument.
        /// </summary>
        Dictionary<NvmeCommandType, ErrorReason> nvmeErrorToReason =
        new Dictionary<NvmeCommandType, ErrorReason>
        {
            {NvmeCommandType.None,         ErrorReason.Success},
            {NvmeCommandType.OpenDrive,    ErrorReason.NvmeOpenDrive},
            {NvmeCommandType.Identify,     ErrorReason.NvmeIdentify},
            {NvmeCommandType.GetLogPage,   ErrorReason.NvmeGetLogPage},
            {NvmeCommandType.CloseDrive,   ErrorReason.NvmeCloseDrive},
            {NvmeCommandType.Others,       ErrorReason.NvmeOthers},
        };

        public override bool StopRequest
        {
            protected get
            {
                return _StopRequest;
            }
            set
            {
                _StopRequest = value;
            }
        }

        /// <summary>
        /// Compared with the command ID taken from bytes 8–15 of the parameter block.
        /// </summary>
        private const ulong SupportCommandID = 2;   //NvmPassThroughレガシーAPI版

        public NvmPassThrough(byte[][] fileDataList) : base(fileDataList)
        {
            TraceLib.Debug(TraceStringService.NvmPassThrough_NvmPassThroughStart);
            SAPIWrapper = new SystemAPIWrapper();

            StopRequest = false;
            TraceLib.Debug(TraceStringService.NvmPassThrough_NvmPassThroughEnd); 
        }

        public override bool IsSupport(ulong commandID)
        {
            TraceLib.Trace(TraceStringService.NvmPassThrough_IsSupport, commandID);
            if (NvmPassThrough.SupportCommandID == commandID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void ExecuteCmd(int command, ulong commandID)
        {
            // Clears any stop request left from an earlier run.
            StopRequest = false;
            TraceLib.Debug(TraceStringService.NvmPassThrough_ExecuteCmdStart, command, commandID);
            ExecuteNvmeCommand(command);
            TraceLib.Debug(TraceStringService.NvmPassThrough_ExecuteCmdEnd);
        }

        private void ExecuteNvmeCommand(int command)
        {
           
            try
            {
                TraceLib.Trace(TraceStringService.NvmPassThrough_ExecuteNvmeCommandStart, command);

                ErrorReason reason = ErrorReason.Success;
                Int32 win32LastError = 0;

                try
                {
                    // Maps the command number to a drive letter: DriveNo1 gives 'A', and DriveNo1
                    // + 2 gives 'C'.
                    char driveChar = (char)(command - DriveInfo.DriveNo1 + (int)'A');

                    UInt64 retPara = ExecuteNvmeCommandInner(driveChar);
                    // Splits the packed value. For 0x02000005 the step part is 0x02000000 and
                    // win32LastError is 5; bits above 31 are dropped by both masks.
                    UInt64 nvmeError = retPara & 0xFF000000;
                    win32LastError = (Int32)(retPara & 0x00FFFFFF);

                    // NVMe特有の結果の場合、置き換える
                    nvmeErrorToReason.TryGetValue((NvmeCommandType)nvmeError, out reason);
                }
                catch (Exception exc)
                {
                    TraceLib.Error(exc);
                    // Any exception from opening, reading or closing the drive becomes Unknown,
                    // with win32LastError still 0 because the split above was not reached.
                    reason = ErrorReason.Unknown;
                }
                // Result area layout: bytes 0–7 hold the reason and bytes 8–15 the error code,
                // both as UInt64. The buffer reaches the mapping only when the service writes all
                // buffers back.
                BitConverter.GetBytes((UInt64)reason).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 0);
                BitConverter.GetBytes((UInt64)win32LastError).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 8);
                TraceLib.Trace(TraceStringService.NvmPassThrough_ExecuteNvmeCommandEnd, reason, SAPIWrapper.Win32LastError);
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.NvmPassThrough_ExecuteNvmeCommandException);
                TraceLib.Error(exc);
                // Propagates to DriveCheck.ExecuteCmd, whose catch turns the result area into NG.
                throw exc;
            }   
   
        }

        private UInt64 ExecuteNvmeCommandInner(Char letter)
        {

            // On INVALID_DRIVE_ID, only the OpenDrive step is reported, with no raw code. No close
            // is attempted because the try below is not entered.
            byte NvmDeviceNumber = NvmPassThroughWrapper.OpenDrive(letter, true);
            if (NvmDeviceNumber == NvmPassThroughWrapper.INVALID_DRIVE_ID)
            {
                return (ulong)NvmeCommandType.OpenDrive;
            }

            try
            {
                // Identify output lands directly in the shared ID data buffer; a nonzero return
                // stops before the log page is read.
                UInt64 ret = NvmPassThroughWrapper.NvmIdentify(NvmDeviceNumber, FileDataList[MemoryMappedFileInfo.MboxDataArea_IDDataOffset]);
                if (ret != 0)
                {
                    return (ret | (ulong)NvmeCommandType.Identify);
                }
                ret = NvmPassThroughWrapper.NvmGetLogPage(NvmDeviceNumber, FileDataList[MemoryMappedFileInfo.MboxDataArea_SMARTDataOffset]);
                if (ret != 0)
                {
                    return (ret | (ulong)NvmeCommandType.GetLogPage);
                }
                
                // Both steps returned 0, so success is reported as 0.
                return ret;
            }
            catch (SystemAPIException)
            {
                throw;
            }
            catch (OperationCanceledException e)
            {
                TraceLib.Error(TraceStringService.NvmPassThrough_ExecuteNvmeCommandInnerOperationCanceledException);
                TraceLib.Error(e);
                throw; 
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.NvmPassThrough_ExecuteNvmeCommandInnerException);
                TraceLib.Error(exc);
                throw;
            }
            finally
            {
                // Runs on every path after a successful open, including the early error returns
                // above.
                NvmPassThroughWrapper.CloseDriveS(NvmDeviceNumber);
            }
        }

    }
}
