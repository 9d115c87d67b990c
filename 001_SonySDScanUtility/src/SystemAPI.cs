/*
 * Gives raw read access to a disk through Win32 handles. VolumeOpen opens the drive's volume into
 * HandleV. PhysicalDriveOpen then asks that volume for its disk number and opens the matching
 * physical drive into HandleP, which SetFilePointerEx and ReadFile use. The volume must be opened
 * first because the disk lookup reads HandleV. Each failure stores the Win32 error in
 * Win32LastError, writes a warning trace and throws SystemAPIException with an ErrorReason. The
 * close methods reset the handles to zero, which _ioctl and the close methods treat as nothing to
 * do.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Sony.SDScanUtility
{
    public class SystemAPI
    {
        /// <summary>
        /// Error code of the most recent call here. It is reset to 0 after a success and passed
        /// into the SystemAPIException that follows a failure.
        /// </summary>
        public int Win32LastError;

        /// <summary>
        /// Physical drive handle used for seeks and reads; IntPtr.Zero means it is not open.
        /// </summary>
        protected IntPtr HandleP = IntPtr.Zero;
        /// <summary>
        /// Volume handle used for the disk-number lookup and for lock and unlock; IntPtr.Zero means
        /// it is not open.
        /// </summary>
        protected IntPtr HandleV = IntPtr.Zero;

        public SystemAPI()
        {

        }

        protected void VolumeOpen(string drive)
        {
            Win32LastError = 0;
            StringBuilder volumeNameBuffer = new StringBuilder(Win32Import.MAX_PATH);

            // The mount point path needs a trailing backslash, so one is appended. This check must
            // pass before the volume itself is opened.
            if (!Win32Import.GetVolumeNameForVolumeMountPoint(drive + "\\", volumeNameBuffer, Win32Import.MAX_PATH))
            {
                Win32LastError = Marshal.GetLastWin32Error();
                TraceLib.Warn(TraceStringService.SystemAPI_VolumeOpen_Error2, Win32LastError.ToString("X8"));
                throw new SystemAPIException(ErrorReason.GetVolumeNameForVolumeMountPoint, Win32LastError);
            }

            Win32LastError = 0;
            HandleV = Win32Import.CreateFile(drive, Win32Import.GENERIC_READ | Win32Import.GENERIC_WRITE, Win32Import.FILE_SHARE_READ | Win32Import.FILE_SHARE_WRITE, 0, Win32Import.OPEN_EXISTING, 0x20000000, (IntPtr)0);
            Win32LastError = Marshal.GetLastWin32Error();
            // CreateFile signals failure with -1, and zero is rejected too. Either value is
            // replaced by IntPtr.Zero so that the close methods skip it.
            if ((HandleV == IntPtr.Zero) || (HandleV.ToInt32() == -1))
            {
                HandleV = IntPtr.Zero;

                TraceLib.Warn(TraceStringService.SystemAPI_VolumeOpen_Error1, Win32LastError.ToString("X8"));
                throw new SystemAPIException(ErrorReason.CreateFileV, Win32LastError);
            }
            Win32LastError = 0;
        }

        /// <summary>
        /// Needs HandleV to be open because the disk number comes from that volume; disk 2, for
        /// example, gives \\.\PhysicalDrive2.
        /// </summary>
        protected void PhysicalDriveOpen()
        {
            string sPhysicalName = @"\\.\PhysicalDrive";
            String deviceNumber = "";

            GetDriveNumberV(ref deviceNumber);
            sPhysicalName += deviceNumber;
            Win32LastError = 0;
            HandleP = Win32Import.CreateFile(sPhysicalName, Win32Import.GENERIC_READ | Win32Import.GENERIC_WRITE, Win32Import.FILE_SHARE_READ | Win32Import.FILE_SHARE_WRITE, 0, Win32Import.OPEN_EXISTING, 0x20000000, (IntPtr)0);
            Win32LastError = Marshal.GetLastWin32Error();
            if ((HandleP == IntPtr.Zero) || (HandleP.ToInt32() == -1))
            {
                HandleP = IntPtr.Zero;

                TraceLib.Warn(TraceStringService.SystemAPI_PhysicalDriveOpen_Error, Win32LastError.ToString("X8"));

                throw new SystemAPIException(ErrorReason.CreateFileP, Win32LastError);
            }
            Win32LastError = 0;
        }


        /// <summary>
        /// Asks the volume in HandleV for its disk extents and returns the disk number of the first
        /// extent as a string. A volume that spans several disks yields only the first disk.
        /// </summary>
        protected void GetDriveNumberV(ref String deviceNumber)
        {
            int returned = 0;
            Win32Import.VOLUME_DISK_EXTENTS extents = new Win32Import.VOLUME_DISK_EXTENTS();
            int size = Marshal.SizeOf<Win32Import.VOLUME_DISK_EXTENTS>(extents);
            IntPtr userBuffer = Marshal.AllocHGlobal(size);
            try
            {
                Win32LastError = 0;
                if (Win32Import.DeviceIoControl(HandleV, Win32Import.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0, userBuffer, (uint)size, ref returned, (IntPtr)0))
                {
                    Win32LastError = 0;
                    extents = (Win32Import.VOLUME_DISK_EXTENTS)Marshal.PtrToStructure(userBuffer, typeof(Win32Import.VOLUME_DISK_EXTENTS));
                    // With no extents there is no disk to open. Win32LastError is still 0 at this
                    // point, so the exception carries 0.
                    if (extents.Extents.Length == 0)
                    {
                        TraceLib.Warn(TraceStringService.SystemAPI_GetDriveNumberV_Error1);
                        throw new SystemAPIException(ErrorReason.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_1, Win32LastError);
                    }
                    deviceNumber = extents.Extents[0].DiskNumber.ToString();
                }
                else
                {
                    Win32LastError = Marshal.GetLastWin32Error();
                    TraceLib.Warn(TraceStringService.SystemAPI_GetDriveNumberV_Error2, Win32LastError.ToString("X8"));

                    throw new SystemAPIException(ErrorReason.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_2, Win32LastError);
                }
            }
            catch
            {
                // Rethrows the exception unchanged; the finally block below still frees the
                // unmanaged buffer on every path.
                throw;
            }
            finally
            {
                try
                {
                    Marshal.FreeHGlobal(userBuffer);
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Closes HandleV only if it holds a real handle, and a zero or -1 handle is skipped
        /// without error. The handle is cleared before any throw, so a second call does nothing.
        /// </summary>
        protected void VolumeClose()
        {
            bool flag = true;
            Win32LastError = 0;
            if (HandleV != IntPtr.Zero && HandleV.ToInt32() != -1)
            {
                flag = Win32Import.CloseHandle(HandleV);
            }
            Win32LastError = Marshal.GetLastWin32Error();

            HandleV = IntPtr.Zero;

            if (!flag)
            {
                TraceLib.Warn(TraceStringService.SystemAPI_VolumeClose_Error, Win32LastError.ToString("X8"));

                throw new SystemAPIException(ErrorReason.CloseHandleV, Win32LastError);
            }
        }

        protected void PhysicalDriveClose()
        {
            bool flag = true;
            Win32LastError = 0;
            if (HandleP != IntPtr.Zero && HandleP.ToInt32() != -1)
            {
                flag = Win32Import.CloseHandle(HandleP);
            }
            Win32LastError = Marshal.GetLastWin32Error();
            HandleP = IntPtr.Zero;
            if (!flag)
            {
                TraceLib.Warn(TraceStringService.SystemAPI_PhysicalDriveClose_Error, Win32LastError.ToString("X8"));

                throw new SystemAPIException(ErrorReason.CloseHandleP, Win32LastError);
            }
        }

        /// <summary>
        /// Reads bufferSize bytes from the current position of HandleP. bufferSize must not exceed
        /// buffer.Length. A read that returns fewer bytes still counts as success at this level.
        /// </summary>
        protected void ReadFile(Byte[] buffer, Int32 bufferSize, out UInt32 numberOfBytesRead)
        {
            Win32LastError = 0;
            bool result;
            unsafe
            {
                // Pins buffer so the native call can write into it without the collector moving
                // it.
                fixed (Byte* pBu = buffer)
                {
                    result = Win32Import.ReadFile(HandleP, (IntPtr)pBu, bufferSize, out numberOfBytesRead, 0) ? true : false;
                    Win32LastError = Marshal.GetLastWin32Error();
                    if (result)
                    {
                        Win32LastError = 0;
                    }
                }
            }
            if (!result)
            {
                TraceLib.Warn(TraceStringService.SystemAPI_ReadFile_Error, Win32LastError.ToString("X8"));

                throw new SystemAPIException(ErrorReason.ReadFile, Win32LastError);
            }
        }

        /// <summary>
        /// Moves the read position of HandleP relative to point; the resulting absolute position is
        /// discarded.
        /// </summary>
        protected void SetFilePointerEx(Int64 offset, StartPoint point)
        {
            Int64 newPoint = 0;

            Win32LastError = 0;
            bool result = Win32Import.SetFilePointerEx(HandleP, offset, out newPoint, GetStartPoint(point));
            Win32LastError = Marshal.GetLastWin32Error();
            if (result)
            {
                Win32LastError = 0;
            }
            if (!result)
            {
                TraceLib.Warn(TraceStringService.SystemAPI_SetFilePointerEx_Error, Win32LastError.ToString("X8"));

                throw new SystemAPIException(ErrorReason.SetFilePointerEx, Win32LastError);
            }
        }

        /// <summary>
        /// Asks the file system to lock the volume. A failure is ignored, so Open goes on without
        /// the lock.
        /// </summary>
        protected void IoctlLock()
        {
            try
            {
                _ioctl(HandleV, Win32Import.FSCTL_LOCK_VOLUME, null, 0, null, 0);
            }
            catch (DeviceIoControlException)
            {
            }
        }

        /// <summary>
        /// Converts a failed unlock into SystemAPIException, using the error code that _ioctl
        /// recorded.
        /// </summary>
        protected void IoctlUnlock()
        {
            try
            {
                _ioctl(HandleV, Win32Import.FSCTL_UNLOCK_VOLUME, null, 0, null, 0);
            }
            catch (DeviceIoControlException)
            {
                throw new SystemAPIException(ErrorReason.DeviceIoControl_FSCTL_UNLOCK_VOLUME_V, this.Win32LastError);
            }
        }


        /// <summary>
        /// Sends one control code to handle. A zero handle returns without any call, which makes
        /// lock and unlock no-ops before open or after close. A failure is traced with the code and
        /// the error, then signalled by DeviceIoControlException for the caller to map.
        /// </summary>
        protected void _ioctl(IntPtr handle, uint ioctlcode, Byte[] inbuffer, uint inbuffersize, Byte[] outbuffer, uint outbuffersize)
        {

            if (handle == IntPtr.Zero)
                return;

            Win32LastError = 0;
            bool result;
            unsafe
            {
                // Pinning a null array yields a null pointer, which is how lock and unlock pass no
                // buffers.
                fixed (byte* pIn = inbuffer)
                {
                    fixed (byte* pOut = outbuffer)
                    {
                        int btw = 0;
                        result = Win32Import.DeviceIoControl(handle, ioctlcode, (IntPtr)pIn, inbuffersize, (IntPtr)pOut, outbuffersize, ref btw, (IntPtr)0) ? true : false;
                        Win32LastError = Marshal.GetLastWin32Error();
                        if (result)
                        {
                            Win32LastError = 0;
                            return;
                        }

                        TraceLib.Warn(TraceStringService.SystemAPI_IOCTL_Error, ioctlcode.ToString("X8"), Win32LastError.ToString("X8"));

                        throw new DeviceIoControlException();
                    }
                }
            }
        }

        /// <summary>
        /// Maps StartPoint to the move-method value that SetFilePointerEx takes; any other value
        /// falls back to 0, the Begin origin.
        /// </summary>
        protected uint GetStartPoint(StartPoint point)
        {
            switch (point)
            {
                case StartPoint.Begin:
                    return 0;
                case StartPoint.Current:
                    return 1;
                case StartPoint.End:
                    return 2;
                default:
                    return 0;
            }
        }

        public enum StartPoint : uint
        {
            Begin = 0,
            Current = 1,
            End = 2
        };

        [Serializable()]
        private class DeviceIoControlException : System.Exception
        {
            public DeviceIoControlException()
                : base()
            { }
        }
    }

    /// <summary>
    /// Reason names the failing step and Win32LastError holds its error code, which is 0 when no
    /// Win32 error applies.
    /// </summary>
    [Serializable()]
    class SystemAPIException : System.Exception
    {
        public ErrorReason Reason
        {
            get;
            protected set;
        }

        public Int32 Win32LastError
        {
            get;
            protected set;
        }

        public SystemAPIException(ErrorReason reason, Int32 win32LastError)
        {
            this.Reason = reason;
            this.Win32LastError = win32LastError;
        }
    }
}
