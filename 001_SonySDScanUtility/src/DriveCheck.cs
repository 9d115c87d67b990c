/*
 * Dispatches a per-drive service command to one of three drive checks, chosen by a command ID read
 * from the shared parameter area. ExecuteCmd parses the parameter block and creates each candidate
 * check in list order until one accepts the ID. It then runs that check on the same shared
 * buffers. Any failure, including an unaccepted ID or a version out of range, is logged and turns
 * the result area into the NG value rather than propagating. StopRequest is forwarded to whichever
 * check object was created last, so a stop from the service reaches the running check.
 */
using System;


namespace Sony.SDScanUtility
{
    public class DriveCheck : CustumCommandBase
    {
        private bool _StopRequest = false;
        public const int MinCommandNo = DriveInfo.DriveNo1;
        public const int MaxCommandNo = DriveInfo.DriveNo26;
        /// <summary>
        /// Tried in this order. Each entry needs a constructor taking the byte[][] buffer list and
        /// must derive from DriveCheckBase, or the creation and cast in ExecuteCmd throw.
        /// </summary>
        Type[] DriveCheckList = new Type[] {typeof(ScsiInquiry), typeof(NvmPassThrough), typeof(SDSignature) };

        DriveCheckBase DriveCheckObj;
        public override bool StopRequest
        {
            get
            {
                return _StopRequest;
            }
            set
            {
                _StopRequest = value;
                // Null until the first ExecuteCmd creates a check object, so a stop before then
                // only sets the local flag.
                if (DriveCheckObj != null)
                {
                    DriveCheckObj.StopRequest = value;
                }
            }
        }

        public DriveCheck(byte[][] fileDataList) : base(fileDataList)
        {
            TraceLib.Debug(TraceStringService.DriveCheck_DriveCheckStart);
            StopRequest = false;
            TraceLib.Debug(TraceStringService.DriveCheck_DriveCheckEnd);
        }

        public override bool IsSupport(int command)
        {
            TraceLib.Debug(TraceStringService.DriveCheck_IsSupport, command);
            // Accepts DriveNo1 through DriveNo26 inclusive; the command value itself later becomes
            // the drive letter.
            return ((MinCommandNo <= command) && (command <= MaxCommandNo));
        }

        public override void ExecuteCmd(int command)
        {
            StopRequest = false;
            try
            {
                TraceLib.Debug(TraceStringService.DriveCheck_ExecuteCmdStart, command);
                // The constructor throws ArgumentException when the version is out of range, and
                // that lands in the catch below.
                DriveCheckCommandParam1 Param = new DriveCheckCommandParam1(this.FileDataList[MemoryMappedFileInfo.MboxDataArea_CommandParam1]);

                bool flg = false;
                foreach(Type t in DriveCheckList)
                {
                    // The object cast makes the whole byte[][] one constructor argument; without
                    // it, array covariance would pass it as the params array and each inner buffer
                    // would become a separate argument.
                    DriveCheckObj = (DriveCheckBase)Activator.CreateInstance(t, (object)FileDataList);

                    // Every rejected candidate is still constructed, and DriveCheckObj is left
                    // pointing at the last one created.
                    flg = DriveCheckObj.IsSupport(Param.CommandID);
                    if (flg == true)
                        break;
                }
                if (flg != true)
                {
                    // No check accepted the ID; the catch below reports NG.
                    throw new ArgumentException();
                }
                DriveCheckObj.ExecuteCmd(command, Param.CommandID);
                
                TraceLib.Debug(TraceStringService.DriveCheck_ExecuteCmdEnd);
            }
            catch(Exception exc)
            {
                TraceLib.Error(TraceStringService.DriveCheck_ExecuteCmdException);
                TraceLib.Error(exc);
                // The error is swallowed after marking the result NG, so the worker thread sees a
                // normal return and still writes the buffers back unless a stop was requested.
                FileDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset].Fill(MemoryMappedFileInfo.MboxData_Result_NG, 0);
            }
        }
    }

    /// <summary>
    /// Wraps the CommandParam1 buffer by reference. Bytes 0–7 are the version and bytes 8–15 the
    /// command ID, each read with BitConverter in machine byte order. The constructor rejects
    /// versions outside SupportMinVersion..SupportMaxVersion.
    /// </summary>
    public class DriveCheckCommandParam1
    {
        byte[] CommandParam;

        public DriveCheckCommandParam1(byte[] commandParam)
        {
            CommandParam = commandParam;
            ParamCheck();
        }

        private void ParamCheck()
        {
           if ((Version < DriveCheckCommandInfo.SupportMinVersion) || (Version > DriveCheckCommandInfo.SupportMaxVersion))
            {
                throw new ArgumentException();
            }
        }

        public byte[] Data
        {
            get
            {
                return CommandParam;
            }
        }

        public ulong Version
        {
            get
            {
                return BitConverter.ToUInt64(CommandParam, 0);
            }
        }

        public ulong CommandID
        {
            get
            {
                return BitConverter.ToUInt64(CommandParam, 8);
            }
        }
    }

}
