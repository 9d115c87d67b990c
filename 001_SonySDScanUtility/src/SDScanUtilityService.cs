/*
 * Hosts the drive-check commands as a Windows service driven by custom control codes. Construction
 * takes the single-instance mutex and maps the shared file. Each OnCustomCommand stops any
 * previous worker, copies the mapped file into buffers, picks the handler whose IsSupport accepts
 * the code and runs it on a new thread. The worker writes all buffers back to the mapping when the
 * handler finishes without a stop request, so results reach clients only through the mapping.
 * Failures before or during the run write the NG result directly to the mapping.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

namespace Sony.SDScanUtility
{
    public partial class SDScanUtilityService : ServiceBase
    {
        /// <summary>
        /// Pairs a handler type with its cached instance; with reuse false, a new instance is
        /// created on every custom command.
        /// </summary>
        private struct CommandType
        {
            public Type commandType;
            public CustumCommandBase commandObject;
            public bool reuse;
            public CommandType(Type commandType, CustumCommandBase commandObject, bool reuse)
            {
                this.commandType = commandType;
                this.commandObject = commandObject;
                this.reuse = reuse;
            }
        }

        /// <summary>
        /// Carries the code and handler into the worker thread as the single object that
        /// Thread.Start accepts.
        /// </summary>
        private struct WorkerThreadParam
        {
            public int commandNo;
            public CustumCommandBase commandObject;
            public WorkerThreadParam(int commandNo, CustumCommandBase commandObject)
            {
                this.commandNo = commandNo;
                this.commandObject = commandObject;
            }
        }

        #region variable declaration
        /// <summary>
        /// Kept for the service's lifetime; holding it keeps the named mutex in existence, which
        /// makes a second UsageRightsLib.Create fail.
        /// </summary>
        private Mutex UsageRightsMutex = null;
        private MemoryMappedFileLib MMFLib = null;

        private CustumCommandBase _CommandObject = null;
        private object SyncObjectForCommand = new object();        
        /// <summary>
        /// Only one worker is tracked; ForcedStop joins or aborts it before a new one is started.
        /// </summary>
        private Thread WorkerForCustomCommand = null;

        /// <summary>
        /// Searched in order by OnCustomCommand; with one entry, every accepted code goes to
        /// DriveCheck.
        /// </summary>
        private CommandType[] CommandTypeList = new CommandType[]
        {
            new CommandType(typeof(DriveCheck), null, false)
        };
        #endregion

        #region private property
        /// <summary>
        /// Locked because the value is set on the service control thread while ForcedStop may read
        /// it during another call.
        /// </summary>
        private CustumCommandBase CommandObject
        {
            get
            {
                CustumCommandBase val = null;

                lock (SyncObjectForCommand)
                {
                    val = _CommandObject;
                }
                return val;
            }
            set
            {
                lock (SyncObjectForCommand)
                {
                    _CommandObject = value;
                }
            }
        }
        #endregion

        #region constructor
        public SDScanUtilityService()
        {
            InitializeComponent();
            Initialize();
        }
        #endregion

        #region protected method
        /// <summary>
        /// Does no setup beyond tracing; the mutex and mapping already exist from the constructor.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                TraceLib.Trace(TraceStringService.OnStart_Start);
                TraceLib.Trace(TraceStringService.OnStart_End);
            }
            catch(Exception e)
            {
                TraceLib.Error(TraceStringService.OnStart_Exception);
                TraceLib.Error(e);
                throw e;
            }
        }

        protected override void OnStop()
        {
            try
            {
                TraceLib.Trace(TraceStringService.OnStop_Start);
                DeInitialize();
                TraceLib.Trace(TraceStringService.OnStop_End);
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringService.OnStop_Exception);
                TraceLib.Error(e);
                throw e;
            }
        }

        protected override void OnCustomCommand(int command)
        {
            try
            {
                TraceLib.Trace(TraceStringService.OnCustomCommand_Start + command);
                // Stops the previous run first, so its worker cannot write its buffers back over
                // the fresh data read below.
                ForcedStop();
                
                // Refreshes every buffer from the mapping, so the handler sees the client's latest
                // parameters.
                GetMemoryMappedFileData();

                bool flg = false;
                CustumCommandBase targetInstance = null;
                for (int i = 0; i < CommandTypeList.Length; i++)
                {
                    // A ref local is needed because CommandType is a struct; assigning
                    // commandObject through a copy would not update the array element.
                    ref CommandType cmd = ref CommandTypeList[i];

                    if (cmd.commandObject == null || cmd.reuse == false)
                    {
                        // Passed as one object so Activator does not treat the byte[][] as its
                        // argument array.
                        cmd.commandObject = (CustumCommandBase)Activator.CreateInstance(cmd.commandType, (object)MMFLib.MMFDataList);
                    }

                    targetInstance = cmd.commandObject;
                    flg = cmd.commandObject.IsSupport(command);
                    if (flg)
                    {
                        if (targetInstance != null)
                        {
                            // Clears any stop flag that an earlier ForcedStop may have set on a
                            // reused instance.
                            targetInstance.StopRequest = false;
                        }
                        cmd.commandObject = targetInstance;
                        break;
                    }
                }
                if (flg == false)
                {
                    // No handler accepted the code; the catch below reports NG.
                    throw new ArgumentException();
                }
                CommandObject = targetInstance;
                WorkerForCustomCommand = new Thread(WorkerThreadForCustomCommand);
                // The handler runs off the service control thread, so this method returns without
                // waiting for the drive access.
                WorkerForCustomCommand.Start(new WorkerThreadParam(command, CommandObject));
                
                TraceLib.Trace(TraceStringService.OnCustomCommand_End); 
            }
            catch(Exception e)
            {
                TraceLib.Error(TraceStringService.OnCustomCommand_Exception);
                TraceLib.Error(e);
                // Writes NG straight to the mapping, since no worker will write the buffers back
                // on this path.
                SetResultValue();
                ForcedStop();
            }
        }
        #endregion

        #region private method
        private void Initialize()
        {
            try
            {
                UsageRightsMutex = UsageRightsLib.Create();
                MMFLib = new MemoryMappedFileLib();
            }
            catch (Exception e)
            {
                // A failure here propagates out of the constructor, so Main never reaches
                // ServiceBase.Run.
                throw e;
            }
        }

        private void DeInitialize()
        {
            try
            {
                // Stops the worker before the handlers are disposed.
                ForcedStop();
                // foreach copies each struct, which is enough here because commandObject is only
                // read.
                foreach(CommandType cmd in CommandTypeList)
                {
                    if (cmd.commandObject != null)
                    {
                        cmd.commandObject.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.SDScanUtilityService_DeInitialize_Error);
                TraceLib.Error(exc);
            }
        }

        private void ForcedStop()
        {
            try
            {
                // Through DriveCheck, this reaches the running check, which can then end early
                // before the join below.
                if (CommandObject != null)
                {
                    CommandObject.StopRequest = true;
                }
                if (WorkerForCustomCommand != null && WorkerForCustomCommand.IsAlive == true)
                {
                    // Waits at most 10000 ms, that is 10 seconds, for the worker to finish on its
                    // own.
                    WorkerForCustomCommand.Join(10000);
                }
                if (WorkerForCustomCommand != null)
                {
                    if (WorkerForCustomCommand.IsAlive == true)
                    {
                        // Still running after the wait: the worker is aborted, then forgotten so
                        // the next command starts with no worker.
                        WorkerForCustomCommand.Abort();
                    }
                    WorkerForCustomCommand = null;
                }
            }
            catch (Exception exc)
            {
                TraceLib.Error(TraceStringService.SDScanUtilityService_ForcedStop_Error);
                TraceLib.Error(exc);
            }
        }

        private void GetMemoryMappedFileData()
        {
            MMFLib.GetMemoryMappedFileData();
        }

        private void SetMemoryMappedFileData()
        {
            MMFLib.SetMemoryMappedFileData();
        }

        private void SetResultValue(byte value = MemoryMappedFileInfo.MboxData_Result_NG)
        {
            MMFLib.SetResultValue(value);

        }

        private void WorkerThreadForCustomCommand(object param)
        {
            try
            {
                WorkerThreadParam p = (WorkerThreadParam)param;
                int commandNo = p.commandNo;
                CustumCommandBase commandObj = p.commandObject;

                // ExecuteCmd fills the shared buffers, including the result area, in place.
                commandObj.ExecuteCmd(commandNo);

                // A stop request means a newer command or shutdown has taken over, so this run's
                // buffers are not written back.
                if (commandObj.StopRequest == false)
                {
                    SetMemoryMappedFileData();
                }
            }
            catch (Exception)
            {
                TraceLib.Error(TraceStringService.SDScanUtilityService_WorkerThreadForCustomCommand_Error);
                // Writes NG straight to the mapping and clears the worker reference.
                SetResultValue();
                WorkerForCustomCommand = null;
            }
        }
        #endregion
    }
}
