/*
 * Exposes a named memory-mapped file as a set of byte buffers, one per entry of
 * MemoryMappedFileInfo.DataAreaList. The constructor creates or opens the mapping and one view
 * accessor per area. GetMemoryMappedFileData copies every view into its buffer, and
 * SetMemoryMappedFileData copies every buffer back, so callers work on the buffers between the two
 * calls. SetResultValue writes just the result area straight through to the mapping.
 */
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Sony.SDScanUtility
{
    class MemoryMappedFileLib
    {
        #region variable declaration
        MemoryMappedFile MMFObject = null;
        MemoryMappedFileSecurity MMFSecurity = null;
        /// <summary>
        /// MMVAList[i] and MMFDataList[i] describe the same area; every loop relies on the two
        /// arrays staying index-aligned and equally long.
        /// </summary>
        MemoryMappedViewAccessor[] MMVAList = null;
        byte[][] _MMFDataList = null;
        #endregion

        #region property
        /// <summary>
        /// The buffers are handed out by reference and filled in place by the command objects, so
        /// the arrays must not be replaced after Initialize.
        /// </summary>
        public byte[][] MMFDataList
        {
            get
            {
                return _MMFDataList;
            }
            private set
            {
                _MMFDataList = value;
            }
        }
        #endregion

        #region internal method
        public MemoryMappedFileLib()
        {
            Initialize();
        }
        #endregion

        #region private method
        private void Initialize()
        {
            // メモリーマップドファイルのアクセス権を指定する
            MMFSecurity = new MemoryMappedFileSecurity();
            // Grants every user read, write and execute on the mapping so processes under any
            // account can open it, while LocalSystem, the account the installer runs the service
            // under, gets full control.
            MMFSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),          //全てのユーザー
                MemoryMappedFileRights.ReadWriteExecute,
                AccessControlType.Allow));
            MMFSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                MemoryMappedFileRights.FullControl,
                AccessControlType.Allow));
            TraceLib.Debug(TraceStringService.MemoryMappedFileLib_InitializeAddAccessRule);

            MMFObject = MemoryMappedFile.CreateOrOpen(MemoryMappedFileInfo.MemoryMappedFileName,
                                                                MemoryMappedFileInfo.MemoryMappedFileSize, MemoryMappedFileAccess.ReadWriteExecute,
                                                                MemoryMappedFileOptions.None, MMFSecurity, HandleInheritability.Inheritable);
            TraceLib.Debug(TraceStringService.MemoryMappedFileLib_InitializeCreateOrOpen);

            MMVAList = new MemoryMappedViewAccessor[MemoryMappedFileInfo.DataAreaList.Length];
            MMFDataList = new byte[MemoryMappedFileInfo.DataAreaList.Length][];

            int i = 0;
            foreach (MemoryMappedFileInfo.DataArea Data in MemoryMappedFileInfo.DataAreaList)
            {
                // Each view starts at its area's offset, so position 0 in the later ReadArray and
                // WriteArray calls is the start of that area, not of the file.
                MMVAList[i] = MMFObject.CreateViewAccessor(Data.Offset, Data.Size, MemoryMappedFileAccess.ReadWriteExecute);
                MMFDataList[i] = new byte[Data.Size];
                i++;
            }
            TraceLib.Debug(TraceStringService.MemoryMappedFileLib_InitializeSetup);
        }
        #endregion

        #region external method
        public void GetMemoryMappedFileData()
        {
            for (int i = 0; i < MMVAList.Length; i++)
            {
                // Each buffer is exactly its area's size, so one call copies the whole area.
                MMVAList[i].ReadArray(0, MMFDataList[i], 0, MMFDataList[i].Length);
            }
        }

        public void SetMemoryMappedFileData()
        {
            for (int i = 0; i < MMVAList.Length; i++)
            {
                MMVAList[i].WriteArray(0, MMFDataList[i], 0, MMFDataList[i].Length);
            }
        }

        /// <summary>
        /// Updates the cached result buffer through Fill and pushes only that one area to the
        /// mapping, leaving the other areas in the mapping untouched.
        /// </summary>
        public void SetResultValue(byte value = MemoryMappedFileInfo.MboxData_Result_NG)
        {
            MMFDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset].Fill(value, 0);
            MMVAList[MemoryMappedFileInfo.MboxDataArea_ResultOffset].WriteArray(0, MMFDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset], 0, MMFDataList[MemoryMappedFileInfo.MboxDataArea_ResultOffset].Length);
        }
        #endregion
    }
}
