/*
 * Reads a fixed list of sectors from a volume into the shared ID data area and records the outcome
 * in the result area; it accepts only command ID 1. ReadSDSignature builds a volume path from the
 * drive letter. ReadSDSignatureExc opens that path, reads one 512-byte sector at each listed
 * offset and always closes it. SystemAPIException reasons and codes are copied into the result
 * area. Between sector reads StopRequest is checked, and a stop ends the read with
 * OperationCanceledException, which is reported as Unknown.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Sony.SDScanUtility
{
    public class SDSignature : DriveCheckBase
    {
        private bool _StopRequest = false;
        private SystemAPIWrapper SAPIWrapper;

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
        /// Passed to SeekRead in this order, each with a count of 1 and SDSectorSize.
        /// </summary>
        readonly uint[] ReadOffsetList = new uint[] { 19, 4, 26, 2 };
        const int SDSectorSize = 512;
        const UInt64 SupportCommandID = 1;   //SD信号読み込みレガシーAPI版

        public SDSignature(byte[][] fileDataList) : base(fileDataList)
        {
            TraceLib.Debug(TraceStringService.SDSignature_SDSignatureStart);
            SAPIWrapper = new SystemAPIWrapper();

            StopRequest = false;
            TraceLib.Debug(TraceStringService.SDSignature_SDSignatureEnd); 
        }

        public override bool IsSupport(ulong commandID)
        {
            TraceLib.Trace(TraceStringService.SDSignature_IsSupport, commandID);
            if(SDSignature.SupportCommandID == commandID)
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
            TraceLib.Debug(TraceStringService.SDSignature_ExecuteCmdStart, command, commandID);
            ReadSDSignature(command);
            TraceLib.Debug(TraceStringService.SDSignature_ExecuteCmdEnd);
        }

        private void ReadSDSignature(int command)
        {
            try
            {
                TraceLib.Trace(TraceStringService.SDSignature_ReadSDSignatureStart, command);

                ErrorReason reason = ErrorReason.Success;
                Int32 win32LastError = 0;

                try
                {
                    char driveChar = (char)(command - DriveInfo.DriveNo1 + (int)'A');
                    // For command DriveNo1 + 4 the drive is 'E', and the path is
                    // VolumeUNCStringHeader followed by "E:".
                    string driveUNCPath = SystemAPIInfo.VolumeUNCStringHeader + driveChar + ":";
                    ReadSDSignatureExc(driveUNCPath);
                }
                catch (SystemAPIException e)
                {
                    reason = e.Reason;
                    win32LastError = e.Win32LastError;
                }
                catch (Exception)
                {
                    // Includes the cancellation from ReadSDSignatureExc, reported as Unknown with
                    // error code 0.
                    reason = ErrorReason.Unknown;
                }
                BitConverter.GetBytes((UInt64)reason).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 0);
                // On success only the reason is written; bytes 8–15 keep whatever the buffer held
                // when it was read from the mapping.
                if(reason != ErrorReason.Success)
                {
                    BitConverter.GetBytes((UInt64)win32LastError).CopyTo(FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 8);
                }
                TraceLib.Trace(TraceStringService.SDSignature_ReadSDSignatureEnd, reason, SAPIWrapper.Win32LastError);
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.SDSignature_ReadSDSignatureException);
                TraceLib.Error(exc);
                // Propagates to DriveCheck.ExecuteCmd, whose catch turns the result area into NG.
                throw exc;
            }   
        }

        private void ReadSDSignatureExc(string path)
        {
            try
            {
                SAPIWrapper.Open(path);

                foreach (uint Offset in ReadOffsetList)
                {
                    //キャンセル押下時はスレッド終了間に合わずに書き込んでしまうため
                    if (StopRequest == true)
                    {
                        // The check runs before every sector read, so a stop prevents further
                        // writes into the ID buffer. The flag is cleared before throwing so a
                        // later run starts unstopped.
                        TraceLib.Warn(TraceStringService.SDSignature_ReadSDSignatureForSonyCancel);
                        StopRequest = false;
                        throw new OperationCanceledException();
                    }
                    // Every read targets the same ID data buffer; where each sector lands in it is
                    // decided by SeekRead.
                    SAPIWrapper.SeekRead(Offset, 1, FileDataList[MemoryMappedFileInfo.MboxDataArea_IDDataOffset], SDSectorSize);
                }
                return;
            }
            //ここで受けたSystemAPIException例外をReadSDSignatureで受けてCommandPrarm1におけるエラー種別に変換して返却する
            catch (SystemAPIException)
            {
                // Rethrown unchanged so ReadSDSignature can copy its Reason and Win32LastError.
                throw;
            }
            catch (OperationCanceledException e)
            {
                TraceLib.Error(TraceStringService.SDSignature_ReadSDSignatureExcOperationCanceledException);
                TraceLib.Error(e);
                throw; 
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.SDSignature_ReadSDSignatureExcException);
                TraceLib.Error(exc);
                throw;
            }
            finally
            {
                // Closes the volume on success, failure and cancellation alike.
                SAPIWrapper.Close();
            }
        }
    }
}
