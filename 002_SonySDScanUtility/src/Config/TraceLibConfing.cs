/*
 * Supplies fixed settings for trace logging: a log folder name, a file name suffix and a registry
 * key path. The output directory is the all-users desktop folder, which the static constructor
 * resolves once.
 */
using System;

namespace Sony.SDScanUtility.Config
{
    internal static class TraceLibConfing
    {
        public const string DebugLogDirectory = "MediaScanUtility";
        public static readonly string OutputDirectory;
        public static readonly string OutputFileNameSuffix = "App";
        public const string DebugLibRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Sony Corporation\MediaScanUtility\Debug";

        static TraceLibConfing()
        {
            OutputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        }
    }
}
