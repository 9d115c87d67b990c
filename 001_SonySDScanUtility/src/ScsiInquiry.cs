/*
 * Sends a SCSI inquiry to a drive letter, with the reply going into the shared ID data area, and
 * records the outcome in the result area; it accepts only command ID 3. ExecuteInquiryInner opens
 * the drive, runs the inquiry and always leaves by throwing SystemAPIException, even when the
 * mapped reason is Success. That makes ExecuteInquiry's catch the place where every outcome
 * becomes a reason and code. After a successful open, the drive is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Sony.SDScanUtility
{
    public class ScsiInquiry : DriveCheckBase
    {
        private bool _StopRequest = false;
        private SystemAPIWrapper SAPIWrapper;
        /// <summary>
        /// Keys are compared with the inquiry return value masked to its top byte. An unlisted
        /// value leaves reason at default(ErrorReason), since TryGetValue overwrites its out
        /// argument.
        /// </summary>
        Dictionary<ulong, ErrorReason> scsiErrorToReason =
           new Dictionary<ulong, ErrorReason>
               {
                        {NvmPassThroughWrapper.NVM_PT_NO_ERROR, ErrorReason.Success},
                        {SystemAPIInfo.GetLastErrorEx, ErrorReason.ScsiWin32ApiError},
                        {SystemAPIInfo.ScsiSenseKeyNotZero, ErrorReason.ScsiSenseKeyNotZero},
                        {SystemAPIInfo.ScsiParameterEtc, ErrorReason.ScsiParameterEtc},
                        {NvmPassThroughWrapper.NVM_PT_SYSTEM_ERROR, ErrorReason.ScsiCanNotAllocateMemory},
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
        private const ulong SupportCommandID = 3;   //ScsiInquiryレガシーAPI版

        public ScsiInquiry(byte[][] fileDataList) : base(fileDataList)
        {
            TraceLib.Debug(TraceStringService.ScsiInquiry_ScsiInquiryStart);
            SAPIWrapper = new SystemAPIWrapper();

            StopRequest = false;
            TraceLib.Debug(TraceStringService.ScsiInquiry_ScsiInquiryEnd); 
        }

        public override bool IsSupport(ulong commandID)
        {
            TraceLib.Trace(TraceStringService.ScsiInquiry_IsSupport, commandID);
            if (ScsiInquiry.SupportCommandID == commandID)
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
            StopRequest = false;
            TraceLib.Debug(TraceStringService.ScsiInquiry_ExecuteCmdStart, command, commandID);
            ExecuteInquiry(command);
            TraceLib.Debug(TraceStringService.ScsiInquiry_ExecuteCmdEnd);
        }

        private void ExecuteInquiry(int command)
        {
            try
            {
                TraceLib.Trace(TraceStringService.ScsiInquiry_ExecuteInquiryStart, command);

                ErrorReason reason = ErrorReason.Success;
                Int32 win32LastError = 0;

                try
                {
                    // Maps the command number to a drive letter: DriveNo1 gives 'A', and DriveNo1
                    // + 3 gives 'D'.
                    char driveChar = (char)(command - DriveInfo.DriveNo1 + (int)'A');
                    ExecuteInquiryInner(driveChar);
                }
                catch (SystemAPIException e)
                {
                    // This is the normal route for success as well as failure, since the inner
                    // method ends with this exception.
                    reason = e.Reason;
                    win32LastError = e.Win32LastError;
                }
                catch (Exception exc)
                {
                    TraceLib.Error(exc);
                    // Covers any other error, including a cancellation; the code stays 0.
                    reason = ErrorReason.Unknown;
                }
                // Unlike SDSignature, this writes the code into bytes 8–15 even on success.
                BitConverter.GetBytes((UInt64)reason).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 0);
                BitConverter.GetBytes((UInt64)win32LastError).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 8);
                TraceLib.Trace(TraceStringService.ScsiInquiry_ExecuteInquiryEnd, reason, SAPIWrapper.Win32LastError);
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.ScsiInquiry_ExecuteInquiryException);
                TraceLib.Error(exc);
                // Propagates to DriveCheck.ExecuteCmd, whose catch turns the result area into NG.
                throw exc;
            }   
        }

        private void ExecuteInquiryInner(Char letter)
        {

            Int32 win32LastError = 0;

            byte ScsiDeviceNumber = NvmPassThroughWrapper.OpenDrive(letter, true);    
            if(ScsiDeviceNumber == NvmPassThroughWrapper.INVALID_DRIVE_ID)
            {
                // An open failure reports ScsiCanNotOpenDrive with code 0; it is thrown before the
                // try, so no close follows.
                throw new SystemAPIException(ErrorReason.ScsiCanNotOpenDrive, win32LastError);
            }

            try
            {
                UInt32 ret = NvmPassThroughWrapper.ScsiInquiry(ScsiDeviceNumber, FileDataList[MemoryMappedFileInfo.MboxDataArea_IDDataOffset]);

                // For a return of 0x01000020 the lookup key is 0x01000000 and the code is 0x20,
                // that is 32; a return of 0 gives key 0 and code 0.
                UInt32 errorType = ret & 0xFF000000;

                ErrorReason reason;
                scsiErrorToReason.TryGetValue(errorType, out reason);

                win32LastError = (Int32)(ret & 0x00FFFFFF);

                // Thrown on every path through the try, carrying Success as well as failures.
                throw new SystemAPIException(reason, win32LastError);

            }
            catch (SystemAPIException)
            {
                // Rethrown unchanged so ExecuteInquiry can read its reason and code.
                throw;
            }
            catch (OperationCanceledException e)
            {
                TraceLib.Error(TraceStringService.ScsiInquiry_ExecuteInquiryInnerOperationCanceledException);
                TraceLib.Error(e);
                throw;
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.ScsiInquiry_ExecuteInquiryInnerException);
                TraceLib.Error(exc);
                throw;
            }
            finally
            {
                // Runs after every outcome once the drive was opened.
                NvmPassThroughWrapper.CloseDriveS(ScsiDeviceNumber);
            }
        }
    }
}
