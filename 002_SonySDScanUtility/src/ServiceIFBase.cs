/*
 * Exchanges commands with a Windows service through a named mutex, a named shared-memory region
 * split into five areas, and custom service control codes. SendCmdCore drives a round trip in
 * order. It takes the mutex and zeroes all five areas, then writes request bytes into areas 1 and
 * 2 and sends the command number. Next it polls area 3 until it changes, and finally reads areas 3
 * to 5 into buffers handed to a result callback. The views are null until OpenShm runs, which
 * IsServiceEnabled triggers when the service is running. UsageRightsMutex is shared state set by
 * GetMutex and released and disposed by ReleaseMutex.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

namespace Sony.SDScanUtility
{
    public class ServiceIFBase : IDisposable
    {
        /// <summary>
        /// OK needs both a finished wait and a successful result read. SendError covers a mutex
        /// failure or any other exception while sending. MemError means reading the result areas
        /// failed. Unknown means the wait itself threw.
        /// </summary>
        public enum SendCmdStutus { OK, SendError, MemError, TimeOut, Unknown };
        /// <summary>
        /// Milliseconds per step, used both by the mutex wait loop and by the completion polling
        /// loop.
        /// </summary>
        private const int PollingInterval = 200;

        protected ServiceController SDScanUtilityServiceController = null;
        protected Mutex UsageRightsMutex = null;
        protected MemoryMappedFile MMFLib = null;
        protected MemoryMappedViewAccessor MMVAccessor1 = null;
        protected MemoryMappedViewAccessor MMVAccessor2 = null;
        protected MemoryMappedViewAccessor MMVAccessor3 = null;
        protected MemoryMappedViewAccessor MMVAccessor4 = null;
        protected MemoryMappedViewAccessor MMVAccessor5 = null;
        protected MemoryMappedFileSecurity MMFSecurity = null;

        /// <summary>
        /// Protected, so only subclasses build it. The access rule grants the world SID read, write
        /// and execute, and it only takes effect when OpenShm creates the mapping.
        /// </summary>
        protected ServiceIFBase()
        {
            SDScanUtilityServiceController = new ServiceController();
            SDScanUtilityServiceController.ServiceName = ServiceConfig.ServiceName;

            MMFSecurity = new MemoryMappedFileSecurity();
            MMFSecurity.AddAccessRule(
                new AccessRule<MemoryMappedFileRights>(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MemoryMappedFileRights.ReadWriteExecute,
                    AccessControlType.Allow));
        }

        /// <summary>
        /// Views are disposed before the mapping they belong to, and the mutex is released before
        /// either.
        /// </summary>
        public void Dispose()
        {
            ReleaseMutex();
            this.MMVAccessor1?.Dispose();
            this.MMVAccessor2?.Dispose();
            this.MMVAccessor3?.Dispose();
            this.MMVAccessor4?.Dispose();
            this.MMVAccessor5?.Dispose();
            this.MMFLib?.Dispose();
            this.SDScanUtilityServiceController?.Dispose();
        }

        public bool IsServiceEnabled()
        {
            var blStatus = false;

            try
            {
                // A fresh controller is created by name because a ServiceController caches its
                // Status until refreshed; the fresh one reads the current state.
                using (var scr = new ServiceController(this.SDScanUtilityServiceController.ServiceName))
                {
                    blStatus = scr.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception err)
            {
                TraceLib.Error(err);
                blStatus = false;
            }
            // Returns true only when the service runs and the mapping is open or can be opened;
            // failures of either step become false rather than exceptions.
            if (blStatus && MMFLib == null)
            {
                try
                {
                    this.OpenShm();
                }
                catch
                {
                    blStatus = false;
                }
            }
            return blStatus;
        }

        protected void OpenShm()
        {
            // Returning early keeps existing views in place, so repeated calls do not replace
            // accessors that callers may hold.
            if (MMFLib != null) return;

            try
            {
                // CreateOrOpen attaches to the region if it already exists under this name;
                // otherwise it creates the region with the size and the world access rule above.
                this.MMFLib = MemoryMappedFile.CreateOrOpen(
                    ServiceConfig.MappedFileName,
                    MemoryMappedFileConfig.DataAreaTotalSize,
                    MemoryMappedFileAccess.ReadWriteExecute,
                    MemoryMappedFileOptions.None,
                    this.MMFSecurity,
                    HandleInheritability.Inheritable);

                // Each accessor is a window starting at its area's offset, so all later reads and
                // writes address an area from position 0.
                this.MMVAccessor1 = this.MMFLib.CreateViewAccessor(MemoryMappedFileConfig.DataArea1Offset, MemoryMappedFileConfig.DataArea1Size, MemoryMappedFileAccess.ReadWriteExecute);
                this.MMVAccessor2 = this.MMFLib.CreateViewAccessor(MemoryMappedFileConfig.DataArea2Offset, MemoryMappedFileConfig.DataArea2Size, MemoryMappedFileAccess.ReadWriteExecute);
                this.MMVAccessor3 = this.MMFLib.CreateViewAccessor(MemoryMappedFileConfig.DataArea3Offset, MemoryMappedFileConfig.DataArea3Size, MemoryMappedFileAccess.ReadWriteExecute);
                this.MMVAccessor4 = this.MMFLib.CreateViewAccessor(MemoryMappedFileConfig.DataArea4Offset, MemoryMappedFileConfig.DataArea4Size, MemoryMappedFileAccess.ReadWriteExecute);
                this.MMVAccessor5 = this.MMFLib.CreateViewAccessor(MemoryMappedFileConfig.DataArea5Offset, MemoryMappedFileConfig.DataArea5Size, MemoryMappedFileAccess.ReadWriteExecute);
            }
            catch (Exception err)
            {
                TraceLib.Error("MemoryMappedFile setting failed.");
                TraceLib.Error(err);
                // Rethrowing lets IsServiceEnabled turn the failure into false and SendCmdCore
                // turn it into SendError.
                throw;
            }
        }

        protected void ResetMappedFile()
        {
            try
            {
                // 1024 zero UInt32 values give a 4096-byte zero buffer. Each write copies the
                // area's size from it, so an area larger than 4096 bytes makes WriteArray throw,
                // which is logged and rethrown.
                byte[] buf = new UInt32[1024].SelectMany(BitConverter.GetBytes).ToArray();
                this.MMVAccessor1.WriteArray(0, buf, 0, MemoryMappedFileConfig.DataArea1Size);
                this.MMVAccessor2.WriteArray(0, buf, 0, MemoryMappedFileConfig.DataArea2Size);
                this.MMVAccessor3.WriteArray(0, buf, 0, MemoryMappedFileConfig.DataArea3Size);
                this.MMVAccessor4.WriteArray(0, buf, 0, MemoryMappedFileConfig.DataArea4Size);
                this.MMVAccessor5.WriteArray(0, buf, 0, MemoryMappedFileConfig.DataArea5Size);
            }
            catch (Exception err)
            {
                TraceLib.Error("MemoryMappedFile reset failed.");
                TraceLib.Error(err);
                throw;
            }
        }

        protected bool ReadMappedFile(int area, int size, byte[] buf)
        {
            bool ret = true;

            try
            {
                MemoryMappedViewAccessor mva = null;
                // Areas 1 to 4 select their own view; any other number, including 0 or a negative
                // value, falls through to area 5.
                switch (area)
                {
                    case 1:
                        mva = this.MMVAccessor1;
                        break;
                    case 2:
                        mva = this.MMVAccessor2;
                        break;
                    case 3:
                        mva = this.MMVAccessor3;
                        break;
                    case 4:
                        mva = this.MMVAccessor4;
                        break;
                    default:
                        mva = this.MMVAccessor5;
                        break;
                }
                mva.ReadArray(0, buf, 0, size);
            }
            catch (Exception err)
            {
                TraceLib.Error("MemoryMappedFile reading failed.");
                TraceLib.Error(err);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Request callbacks receive param1 and param2, and their byte arrays are written from
        /// offset 0 of areas 1 and 2. The result callback receives areas 3, 4 and 5 plus
        /// resultParam. A cancel exception thrown by cancelCheck is the only exception that reaches
        /// the caller; every other failure becomes a status.
        /// </summary>
        protected SendCmdStutus SendCmdCore(int iCmdNo, uint waitSec, Func<object, byte[]> createData1, object param1, Func<object, byte[]> createData2, object param2, Action<byte[], byte[], byte[], object> resultAction, object resultParam, Action<object> cancelCheck = null, object cancelParam = null)
        {
            SendCmdStutus stats = SendCmdStutus.SendError;

            try
            {
                if (this.GetMutex(waitSec))
                {
                    // Zeroing area 3 before the command is what lets WaitCommandEnd detect
                    // completion, since the area stays all-zero until the service writes a result.
                    this.ResetMappedFile();

                    if (createData1 != null)
                    {
                        var buf = createData1(param1);
                        this.MMVAccessor1.WriteArray(0, buf, 0, buf.Length);
                    }

                    if (createData2 != null)
                    {
                        var buf = createData2(param2);
                        this.MMVAccessor2.WriteArray(0, buf, 0, buf.Length);
                    }

                    // The command number reaches the service as a custom control code. Area
                    // contents must already be in place here because the service may read them
                    // immediately.
                    this.SDScanUtilityServiceController.ExecuteCommand(iCmdNo);

                    stats = this.WaitCommandEnd(waitSec, cancelCheck, cancelParam);

                    // The result callback runs only after a successful wait; a timeout returns
                    // without reading areas 3 to 5.
                    if (stats == SendCmdStutus.OK)
                    {
                        if (resultAction != null)
                            stats = this.SendCmdAfter(resultAction, resultParam);
                    }
                }
                else
                {
                    stats = SendCmdStutus.SendError;
                }
            }
            catch (ApplicationCanceledOnProgressException err)
            {
                // Cancellation is passed on instead of being reported as SendError; the finally
                // block still releases the mutex.
                throw err;
            }
            catch (Exception err)
            {
                TraceLib.Error("Command sennding failed.");
                TraceLib.Error(err);
                stats = SendCmdStutus.SendError;
            }
            finally
            {
                // Runs on every path, including when the mutex was never obtained; release errors
                // are logged inside ReleaseMutex rather than thrown.
                this.ReleaseMutex();
            }

            return stats;
        }

        /// <summary>
        /// Returns false instead of throwing, both on timeout and when the named mutex cannot be
        /// opened. With waitSec 2 the loop tries 11 times: failures raise waitTime to 200, 400 and
        /// on to 2200, and 2200 exceeds 2000. Waiting therefore lasts about 2.2 s. With waitSec 0
        /// it tries exactly once.
        /// </summary>
        protected bool GetMutex(uint waitSecParam)
        {
            bool success = true;

            try
            {
                UInt32 waitTime = 0;

                // The mutex is opened, never created, so another process must already have created
                // it under this name.
                this.UsageRightsMutex = Mutex.OpenExisting(ServiceConfig.MutexName);

                do
                {
                    success = this.UsageRightsMutex.WaitOne(PollingInterval);

                    if (success) break;

                    waitTime += PollingInterval;
                }
                while (waitTime <= waitSecParam * 1000);

                if (!success) TraceLib.Error("GetMutex Time out");
            }
            catch (Exception err)
            {
                TraceLib.Error("Failed to get Mutex.");
                TraceLib.Error(err);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Release and dispose sit in separate try blocks so the handle is still disposed when
        /// releasing fails, for example when this thread does not own the mutex.
        /// </summary>
        protected void ReleaseMutex()
        {
            try
            {
                if (this.UsageRightsMutex != null)
                {
                    this.UsageRightsMutex.ReleaseMutex();
                }
            }
            catch (Exception err)
            {
                TraceLib.Error("Failed to release Mutex.");
                TraceLib.Error(err);
            }

            try
            {
                if (this.UsageRightsMutex != null)
                {
                    this.UsageRightsMutex.Dispose();
                }
            }
            catch (Exception err)
            {
                TraceLib.Error("Failed to dispose Mutex.");
                TraceLib.Error(err);
            }
        }

        /// <summary>
        /// Each step calls cancelCheck, sleeps 200 ms and then reads area 3. A change from all
        /// zeros ends the wait with waitTime left unchanged. With waitSec 2, eleven unchanged reads
        /// push waitTime to 2200 and the wait reports TimeOut after about 2.2 s.
        /// </summary>
        protected SendCmdStutus WaitCommandEnd(uint waitSecParam, Action<object> cancelCheck = null, object cancelParam = null)
        {
            SendCmdStutus stats = SendCmdStutus.Unknown;

            try
            {
                byte[] clear = new UInt32[1024].SelectMany(BitConverter.GetBytes).ToArray();
                byte[] buf = new byte[MemoryMappedFileConfig.DataArea3Size];
                UInt32 waitTime = 0;

                do
                {
                    // cancelCheck signals cancellation only by throwing; it runs before each
                    // sleep, so a cancel is seen within one polling step.
                    if (cancelCheck != null)
                    {
                        cancelCheck(cancelParam);
                    }

                    System.Threading.Thread.Sleep(PollingInterval);

                    // Reads the whole of area 3 each time, comparing it against the zero buffer
                    // from the start.
                    this.MMVAccessor3.ReadArray(0, buf, 0, MemoryMappedFileConfig.DataArea3Size);

                    // If the content does not match
                    if (!clear.SequenceEqual(buf)) break;

                    waitTime += PollingInterval;
                }
                while (waitTime <= waitSecParam * 1000);

                // The loop ends either by break, with waitTime still within the limit, or by
                // exhaustion, with waitTime past it; this test tells the two apart.
                if (waitTime <= waitSecParam * 1000)
                {
                    TraceLib.Trace("WaitCommandEnd Time : " + waitTime);
                    stats = SendCmdStutus.OK;
                }
                else
                {
                    TraceLib.Error("WaitCommandEnd Time out");
                    stats = SendCmdStutus.TimeOut;
                }
            }
            catch (ApplicationCanceledOnProgressException err)
            {
                TraceLib.Trace("WaitCommandEnd Cancel");
                // Rethrown so SendCmdCore can pass the cancellation up instead of turning it into
                // Unknown.
                throw err;
            }
            catch (Exception err)
            {
                TraceLib.Error("Failed to wait for command completion.");
                TraceLib.Error(err);
                stats = SendCmdStutus.Unknown;
            }

            return stats;
        }

        protected delegate void ResultAction(byte[] d1, byte[] d2, out object o1);

        /// <summary>
        /// Each area is copied into a new buffer of that area's size. The &amp;&amp; stops at the
        /// first failed read, leaving MemError, and an exception thrown by the callback also ends
        /// as MemError.
        /// </summary>
        protected SendCmdStutus SendCmdAfter(Action<byte[], byte[], byte[], object> resultAction, object resultParam)
        {
            SendCmdStutus stats = SendCmdStutus.MemError;

            try
            {
                byte[] buf1 = new byte[MemoryMappedFileConfig.DataArea3Size];
                byte[] buf2 = new byte[MemoryMappedFileConfig.DataArea4Size];
                byte[] buf3 = new byte[MemoryMappedFileConfig.DataArea5Size];

                if (this.ReadMappedFile(3, MemoryMappedFileConfig.DataArea3Size, buf1) &&
                    this.ReadMappedFile(4, MemoryMappedFileConfig.DataArea4Size, buf2) &&
                    this.ReadMappedFile(5, MemoryMappedFileConfig.DataArea5Size, buf3))
                {
                    resultAction(buf1, buf2, buf3, resultParam);
                    stats = SendCmdStutus.OK;
                }
            }
            catch (Exception err)
            {
                TraceLib.Error("Failed to get result.");
                TraceLib.Error(err);
                stats = SendCmdStutus.MemError;
            }

            return stats;
        }

        /// <summary>
        /// Test helpers address the service by its configured name directly, without the mutex or
        /// shared memory.
        /// </summary>
        [Obsolete("Function for testing is called.")]
        public static void TestServiceStart()
        {
            var scr = new ServiceController(ServiceConfig.ServiceName);
            scr.Start();
        }

        [Obsolete("Function for testing is called.")]
        public static void TestServiceStop()
        {
            var scr = new ServiceController(ServiceConfig.ServiceName);
            scr.Stop();
        }

        /// <summary>
        /// Returns the exception text instead of throwing when the status cannot be read.
        /// </summary>
        [Obsolete("Function for testing is called.")]
        public static string TestGetServiceStatus()
        {
            try
            {
                var scr = new ServiceController(ServiceConfig.ServiceName);
                var status = scr.Status;
                return status.ToString();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        [Obsolete("Function for testing is called.")]
        public void TestOpenShm() { this.OpenShm(); }

        [Obsolete("Function for testing is called.")]
        public bool TestReadMappedFile(int area, int size, byte[] buf) { return this.ReadMappedFile(area, size, buf); }

        public delegate void TestResultAction(byte[] d1, byte[] d2, byte[] d3, out object o1);

        public void TestResultActionFunc(byte[] d1, byte[] d2, byte[] d3, object o1) { this.func(d1, d2, d3, out o1); }

        private TestResultAction func = null;

        /// <summary>
        /// Stores the out-parameter delegate in func and passes TestResultActionFunc to
        /// SendCmdCore, which adapts it to the four-argument Action that SendCmdCore expects; the
        /// status comes back as its enum integer.
        /// </summary>
        [Obsolete("Function for testing is called.")]
        public int TestSendCmdCore(int iCmdNo, uint waitSec, Func<object, byte[]> createData1, object param1, Func<object, byte[]> createData2, object param2, TestResultAction resultAction, object resultParam)
        {
            this.func = resultAction;
            return (int)this.SendCmdCore(iCmdNo, waitSec, createData1, param1, createData2, param2, this.TestResultActionFunc, resultParam);
        }
    };
}
