/*
 * Names the kernel objects and service registration strings. The Global\ prefix places the mutex
 * and mapped file in the global kernel namespace, so a service and a desktop session can open the
 * same objects.
 */
using System;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// サービス情報
    /// </summary>
    internal class ServiceConfig
    {
        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        public const string MutexName = @"Global\SonySDScanUtilityHelperMutex";
        public const string MappedFileName = @"Global\SonySDScanUtilityHelperMappedFile";
        public const string Description = @"Memory card will be checked. Media Scan Utility cannot be used unless this service is running.";
        public const string DisplayName = @"Sony Media Scan Utility Application Helper";
        public const string ServiceName = @"MediaScanUtilityHelper";
    }
}
