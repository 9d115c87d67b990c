/*
 * Writes timestamped log lines through System.Diagnostics.Trace, filtered by a bit mask of levels.
 * On first use the mask is built from a registry value and from marker files in the common data
 * folder. An oversized log file is rotated and a file listener is attached when the file bit is
 * set. Runtime and OS details are then logged at info level. The level methods pass their bit to
 * CommonWriteLineIf, which writes only when that bit is in the mask. DebugDump and the obsolete
 * DebugWriteLine ignore the mask.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.SDScanUtility.Config;


namespace Sony.SDScanUtility
{
    static class TraceLib
    {
        #region Constants
        /// <summary>
        /// The level bits are distinct powers of two that combine with OR: Info plus Warn is 1 |
        /// 256 = 257. LogModeFile only decides whether a file listener is attached.
        /// </summary>
        private const int LogModeOff = 0;
        private const int LogModeInfo0 = 1;
        private const int LogModeTrace0 = 16;
        private const int LogModeWarn0 = 256;
        private const int LogModeError0 = 4096;
        private const int LogModeDebug0 = 65536;
        private const int LogModeFile = 268435456;
        private const string RegistryRegistryMode = "DebugLogMode";
        private const string TraceFileName = "MediaScanUtilityTraceLogOutput.txt";
        private const string DebugFileName = "MediaScanUtilityDebugLogOutput.txt";
        private const string OutputFileNamePrefix = "MediaScanUtility_";
        private const string OutputFileNameExtension1 = ".txt";
        private const string OutputFileNameExtension2 = ".bk.txt";
        /// <summary>
        /// Rotation threshold: 1024 × 512 = 524288 bytes.
        /// </summary>
        private const long MaxFileSize = 1024 * 512; // 1024x512:0.5MB

        #endregion
        #region Fields

        /// <summary>
        /// Current level mask; 0 turns every level off.
        /// </summary>
        private static int LogMode;

        #endregion
        /// <summary>
        /// Runs once before the first use, so the mask and the listener exist before any message is
        /// filtered.
        /// </summary>
        static TraceLib()
        {
            DebugSetup();
            OutputInformation();
        }

        private static void DebugSetup()
        {
            try
            {
                CheckRegistry();
                CheckFile();

                // With a mask of 0 nothing is set up: Trace keeps its default listeners and
                // AutoFlush is left alone.
                if (LogMode != LogModeOff)
                {
                    string fileNameB;
                    string fileNameP;
                    if ((LogMode & LogModeFile) != 0)
                    {
                        string logdir = Path.Combine(TraceLibConfing.OutputDirectory, TraceLibConfing.DebugLogDirectory);
                        fileNameP = logdir + Path.DirectorySeparatorChar + OutputFileNamePrefix + TraceLibConfing.OutputFileNameSuffix + OutputFileNameExtension1;

                        fileNameB = logdir + Path.DirectorySeparatorChar + OutputFileNamePrefix + TraceLibConfing.OutputFileNameSuffix + OutputFileNameExtension2;

                        // Rotation runs before the listener opens the file, so the file is not
                        // held open while it is moved.
                        FileBackup(fileNameP, fileNameB);

                        CreateDirectory(logdir);
                        TextWriterTraceListener listener = new TextWriterTraceListener(fileNameP);
                        System.Diagnostics.Trace.Listeners.Add(listener);
                    }

                    System.Diagnostics.Trace.AutoFlush = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing, and casting null to int throws,
        /// as does any value that is not a 32-bit integer. Both cases end with logging off.
        /// </summary>
        private static void CheckRegistry()
        {
            try
            {
                LogMode = (int)Registry.GetValue(TraceLibConfing.DebugLibRegistryKey, RegistryRegistryMode, LogModeOff);
            }
            catch (Exception)
            {
                LogMode = LogModeOff;
            }
        }

        private static void CreateDirectory(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch
            {
            }

        }

        /// <summary>
        /// A log of at least MaxFileSize bytes is moved to the backup name, replacing any earlier
        /// backup, while smaller logs stay and keep growing. Any failure is ignored.
        /// </summary>
        private static void FileBackup(string sourceFileName, string destFileName)
        {
            try
            {
                if (File.Exists(sourceFileName))
                {
                    FileInfo fi = new FileInfo(sourceFileName);
                    if (fi.Length >= MaxFileSize)
                    {
                        if (File.Exists(destFileName))
                        {
                            // File.Replace with a null backup name overwrites the old backup with
                            // the current log.
                            File.Replace(sourceFileName, destFileName, null);
                        }
                        else
                        {
                            File.Move(sourceFileName, destFileName);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marker files only add bits. The trace file turns on file output and every level but
        /// debug, and the debug file adds debug as well. An exception clears the whole mask,
        /// including the bits from the registry.
        /// </summary>
        private static void CheckFile()
        {
            try
            {
                if (File.Exists(System.IO.Path.Combine(CommonPath.GetApplicationDataFolderPath(), TraceFileName)))
                {
                    LogMode = LogMode | LogModeFile | LogModeInfo0 | LogModeTrace0 | LogModeWarn0 | LogModeError0;
                }

                if (File.Exists(System.IO.Path.Combine(CommonPath.GetApplicationDataFolderPath(), DebugFileName)))
                {
                    LogMode = LogMode | LogModeFile | LogModeInfo0 | LogModeTrace0 | LogModeWarn0 | LogModeError0 | LogModeDebug0;
                }
            }
            catch (Exception)
            {
                LogMode = LogModeOff;
            }
        }

        private static void OutputInformation()
        {
            Info("Application version        : " + Application.ProductVersion);
            Info("Application process is x64 : " + System.Environment.Is64BitProcess.ToString());
            Info("Windows Version            : " + System.Environment.OSVersion);
            Info("Windows Service Pack       : " + System.Environment.OSVersion.ServicePack);
            Info("Windows Process is x64     : " + System.Environment.Is64BitOperatingSystem.ToString());
            Info(".Net Framework version     : " + System.Environment.Version);

        }

        /// <summary>
        /// The default Mode of 0 never matches, so a call without a level writes nothing. Lines
        /// read time : thread name(thread id): message, with an empty name for unnamed threads.
        /// </summary>
        private static void CommonWriteLineIf(this string Message, int Mode = LogModeOff)
        {
            try
            {
                System.Diagnostics.Trace.WriteLineIf((LogMode & Mode) != LogModeOff, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " : " + Thread.CurrentThread.Name + "(" + Thread.CurrentThread.ManagedThreadId + "): " + Message);
            }
            catch (Exception) { }
        }

        #region Info

        public static void Info(string msg)
        {
            msg.CommonWriteLineIf(LogModeInfo0);
        }
        #endregion
        #region Trace

        public static void Trace(string msg)
        {
            msg.CommonWriteLineIf(LogModeTrace0);
        }

        /// <summary>
        /// Appends the arguments in parentheses, so message Read with arguments 3 and 7 writes
        /// Read(3, 7).
        /// </summary>
        public static void Trace(string msg, params object[] args)
        {
            (msg + "(" + string.Join(", ", args) + ")").CommonWriteLineIf(LogModeTrace0);
        }

        /// <summary>
        /// Logged at warn level through the Warn string overload, not at trace level.
        /// </summary>
        public static void Trace(Exception e)
        {
            TraceLib.Warn(e.Message + Environment.NewLine + e.StackTrace);
        }

        #endregion
        #region Warn
        public static void Warn(string msg)
        {
            msg.CommonWriteLineIf(LogModeWarn0);
        }

        public static void Warn(string msg, params object[] args)
        {
            (msg + "(" + string.Join(", ", args) + ")").CommonWriteLineIf(LogModeWarn0);
        }

        public static void Warn(Exception e)
        {
            TraceLib.Warn(e.Message + Environment.NewLine + e.StackTrace);
        }

        #endregion
        #region Error
        public static void Error(string msg)
        {
            msg.CommonWriteLineIf(LogModeError0);
        }

        /// <summary>
        /// Adds the full exception type name in front, which the Warn and Trace exception overloads
        /// do not.
        /// </summary>
        public static void Error(Exception e)
        {
            TraceLib.Error(e.GetType().FullName + ":" + e.Message + Environment.NewLine + e.StackTrace);
        }


        #endregion
        #region Debug
        public static void Debug(string msg)
        {
            msg.CommonWriteLineIf(LogModeDebug0);
        }

        public static void Debug(string msg, params object[] args)
        {
            (msg + "(" + string.Join(", ", args) + ")").CommonWriteLineIf(LogModeDebug0);
        }

        /// <summary>
        /// Writes the bytes to a DUMP_ file named by the current time, in a folder on the common
        /// desktop, whatever the mask. The millisecond uses four digits, so 7 becomes 0007, and a
        /// file with the same name is overwritten. Any failure is ignored.
        /// </summary>
        public static void DebugDump(this byte[] Data)
        {
            try
            {
                DateTime date = DateTime.Now;

                string strDmpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                strDmpFile += Path.DirectorySeparatorChar + TraceLibConfing.DebugLogDirectory;
                Directory.CreateDirectory(strDmpFile);
                strDmpFile += Path.DirectorySeparatorChar + "DUMP_" + date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00") + "_" + date.Hour.ToString("00") + date.Minute.ToString("00") + date.Second.ToString("00") + "_" + date.Millisecond.ToString("0000") + ".bin";
                File.WriteAllBytes(strDmpFile, Data);
            }
            catch { }
        }
        #endregion
        #region Obsolete
        /// <summary>
        /// Writes on every call, bypassing the mask, and uses the default date format instead of
        /// the fixed timestamp.
        /// </summary>
        [System.Obsolete("Please use the DebugWriteLineIf.")]
        public static void DebugWriteLine(this string Message)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(DateTime.Now + " : " + Message);
            }
            catch (Exception) { }
        }
        #endregion
    }

}
