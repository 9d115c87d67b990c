/*
 * Creates the named mutex that lets only one instance of the service start, with an access rule
 * that lets any account wait on it and release it.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Sony.SDScanUtility
{
    class UsageRightsLib
    {
        /// <summary>
        /// クライアントに相当する本ヘルパープロセスとリソースである MemoryMappedFile に対し、
        /// 多重起動防止と排他制御のため、Mutex に対して、ユーザーやグループ対するユーザー権限を作成する
        /// </summary>
        /// <returns></returns>
        public static Mutex Create()
        {
            TraceLib.Debug(TraceStringService.UsageRightsLib_Create_Start);

            MutexSecurity MtxSecurity = new MutexSecurity();
            TraceLib.Debug(TraceStringService.UsageRightsLib_Create_MutexSecurity);

            // Synchronize allows waiting on the mutex and Modify allows releasing it, for every
            // user.
            MutexAccessRule MtxAccessRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), //全てのユーザー
                MutexRights.Modify | MutexRights.Synchronize,
                AccessControlType.Allow);
            TraceLib.Debug(TraceStringService.UsageRightsLib_Create_MutexAccessRule);

            MtxSecurity.AddAccessRule(MtxAccessRule);

            bool mtxAquired;
            // Requests initial ownership. mtxAquired is the createdNew result, so it is false
            // whenever a mutex with this name already exists, whoever holds it.
            Mutex mtx = new Mutex(true,
                MemoryMappedFileInfo.MboxName,
                out mtxAquired,
                MtxSecurity);
            // Another process already created the mutex, so the service constructor fails here.
            if (!mtxAquired)
            {
                TraceLib.Error(TraceStringService.UsageRightsLib_Create_Mutex_NG);
                mtx.Dispose();
                throw new ApplicationException();
            }
            TraceLib.Debug(TraceStringService.UsageRightsLib_Create_Mutex);

            // Ownership is given up at once; the returned Mutex keeps the name in existence for as
            // long as it stays open.
            mtx.ReleaseMutex();
            TraceLib.Debug(TraceStringService.UsageRightsLib_Create_End);

            return mtx;
        }
    }
}
