/*
 * Combines the raw disk steps into open, page read and close. Open first drops any earlier
 * handles, then opens the volume, locks it and opens the physical drive. SeekRead reads whole
 * pages starting at a page offset, and Close undoes everything while ignoring each failure.
 */
using System;

namespace Sony.SDScanUtility
{
    public class SystemAPIWrapper : SystemAPI
    {
        /// <summary>
        /// The constructor points this at ApiSeekRead, and SeekRead calls it.
        /// </summary>
        private System.Action<UInt32, UInt16, Byte[], UInt16> DoRead;
        public SystemAPIWrapper()
        {
            DoRead = (p, n, b, s) => this.ApiSeekRead(p, n, b, s);
        }

        public void Open(String drive)
        {
            Close();

            VolumeOpen(drive);
            Lock();
            PhysicalDriveOpen();
        }


        /// <summary>
        /// Unlocks before closing the handles. Each step runs even if an earlier one throws, and
        /// none of their exceptions escape.
        /// </summary>
        public void Close()
        {
            try
            {
                Unlock();
            }
            catch (Exception) { }


            try
            {
                PhysicalDriveClose();
            }
            catch (Exception) { }

            try
            {
                VolumeClose();
            }
            catch (Exception) { }
        }

        public void Lock()
        {
            IoctlLock();
        }

        public void Unlock()
        {
            IoctlUnlock();
        }



        public void SeekRead(UInt32 PageOffset, UInt16 NumberOfPage, Byte[] Buffer, UInt16 PageSize)
        {
            DoRead(PageOffset, NumberOfPage, Buffer, PageSize);
        }



        private void ApiSeekRead(UInt32 PageOffset, UInt16 NumberOfPage, Byte[] Buffer, UInt16 PageSize)
        {
            // The byte offset is PageOffset × PageSize, e.g. page 10 of 512 bytes is offset 5120;
            // the multiply is done in 64 bits, so offsets beyond 4 GiB do not wrap.
            SetFilePointerEx((Int64)PageOffset * PageSize, StartPoint.Begin);

            UInt32 readsize;

            // Reads all pages in one call; 4 pages of 512 bytes is 2048 bytes, and Buffer must
            // hold at least that many.
            this.ReadFile(Buffer, PageSize * NumberOfPage, out readsize);

            // A short read counts as failure here even though ReadFile itself succeeded.
            if (readsize != PageSize * NumberOfPage)
            {
                throw new SystemAPIException(ErrorReason.ReadFile, this.Win32LastError);
            }
        }

    }
}
