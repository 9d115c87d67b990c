/*
 * Static logger whose output level is fixed once, on first use of the class. The static
 * constructor reads a bit mask from the registry and ORs in bits for marker files found in the
 * shared application data folder. When the file bit is set, it rotates an oversized log and
 * attaches a file listener to System.Diagnostics.Trace. Each public method tags its message with
 * one level bit, and CommonWriteLineIf adds the time and thread and writes only when LogMode holds
 * that bit. Setup and writing catch and drop their own exceptions.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Security.Principal;

using Sony.SDScanUtility.Config;
using Microsoft.Win32;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// デバッグ用、トレースライブラリ
    /// </summary>
    internal static class TraceLib
    {
        #region フィールド
        // LogModeの定数
        const int LogModeOff = 0;
        /// <summary>
        /// Level bits sit four apart at bits 0, 4, 8, 12 and 16, with file output at bit 28; a
        /// registry value of 0x10001001, for example, means file output with Info and Error.
        /// </summary>
        const int LogModeInfo0 = 1 << 0;
        const int LogModeTrace0 = 1 << 4;
        const int LogModeWarn0 = 1 << 8;
        const int LogModeError0 = 1 << 12;
        const int LogModeDebug0 = 1 << 16;
        const int LogModeFile = 1 << 28;

        /// <summary>
        /// Registry value name read under TraceLibConfing.DebugLibRegistryKey; the two file names
        /// are marker files whose presence alone turns logging on.
        /// </summary>
        const string RegistryRegistryMode = "DebugLogMode";
        const string TraceFileName = "MediaScanUtilityTraceLogOutput.txt";
        const string DebugFileName = "MediaScanUtilityDebugLogOutput.txt";

        #region Attribute

        /// <summary>
        /// LogMode フィールドの参照/更新
        /// </summary>
        static private int LogMode;
        #endregion //Atrribute
        #endregion //フィールド
        #region 定数

        // file定義

        // ファイル名 前半
        const string OutputFileNamePrefix = "MediaScanUtility_";
        // ファイル名 後半 拡張子
        const string OutputFileNameExtension1 = ".txt";
        /// <summary>
        /// Backup name the log moves to once it reaches MaxFileSize; only one older generation is
        /// kept.
        /// </summary>
        const string OutputFileNameExtension2 = ".bk.txt";
        // ログファイルサイズ
        const long MaxFileSize = 0x00080000;    //512KByte

        #endregion //定数

        #region メソッド
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static TraceLib()
        {
            // Setup must run first because OutputInformation writes through Info, which drops
            // everything while LogMode is still 0.
            DebugSetup();
            OutputInformation();
        }

        /// <summary>
        /// デバッグログを出力するための前準備をする
        /// </summary>
        static private void DebugSetup()
        {
            // The registry is read first, then the files. CheckFile only ORs bits in, so markers
            // add to the registry mode, but an exception in CheckFile resets the whole mode to
            // off.
            try
            {
                //レジストリによるLogMode値の取得
                CheckRegistry();

                //ファイルによるLogMode値の取得
                CheckFile();
                if (LogMode != LogModeOff)
                {
                    // Fileへの出力指定チェック
                    if ((LogMode & LogModeFile) != 0)
                    {
                        // ファイル名/出力先
                        string OutputDirectory = System.IO.Path.Combine(TraceLibConfing.OutputDirectory, TraceLibConfing.DebugLogDirectory);
                        // The log path joins the TraceLibConfing output and log directories, then
                        // MediaScanUtility_ plus the suffix plus .txt; the backup sits beside it,
                        // ending in .bk.txt.
                        string fileNameStr = OutputDirectory + System.IO.Path.DirectorySeparatorChar + OutputFileNamePrefix + TraceLibConfing.OutputFileNameSuffix + OutputFileNameExtension1;
                        string bkupfileNameStr = OutputDirectory + System.IO.Path.DirectorySeparatorChar + OutputFileNamePrefix + TraceLibConfing.OutputFileNameSuffix + OutputFileNameExtension2;
                        // Rotation runs before the listener is created, so the listener never
                        // holds the file being renamed.
                        FileBackup(fileNameStr, bkupfileNameStr);

                        // アウトプット
                        // The directory is created before the listener is built so that the file
                        // can be opened on first use.
                        CreateDirectory(OutputDirectory);
                        // TextWriterTraceListener appends to an existing file, so a log under the
                        // size limit keeps growing across runs until a later start rotates it.
                        TextWriterTraceListener listener = new TextWriterTraceListener(fileNameStr);
                        // Trace.Listeners is process-wide, so any other Trace output in the
                        // process also lands in this file.
                        System.Diagnostics.Trace.Listeners.Add(listener);
                    }
                    // Set whenever any bit is on, even without the file bit, so each line is
                    // flushed to every listener as it is written.
                    System.Diagnostics.Trace.AutoFlush = true;
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// レジストリからログ出力モードを取得する
        /// </summary>
        static private void CheckRegistry()
        {
            try
            {
                // GetValue returns null when the key is missing and LogModeOff when only the value
                // is missing. A null or non-integer value makes the cast throw, and the catch
                // turns that into LogModeOff.
                LogMode = (int)Registry.GetValue(TraceLibConfing.DebugLibRegistryKey, RegistryRegistryMode, LogModeOff);
            }
            catch (Exception)
            {
                LogMode = LogModeOff;
                return;
            }
        }

        /// <summary>
        /// ディレクトリ作成
        /// </summary>
        /// <param name="dir">作成ディレクトリ(パス)</param>
        static private void CreateDirectory(string dir)
        {
            try
            {
                // Also creates any missing parent folders, and does nothing if the folder already
                // exists.
                Directory.CreateDirectory(dir); //ないファイル、フォルダーは作成

                // Grants the Everyone SID full control, inherited by subfolders and files, which
                // lets processes under other accounts write to the same log folder.
                FileSystemAccessRule rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                DirectorySecurity ds = Directory.GetAccessControl(dir);
                ds.SetAccessRule(rule);
                // Any failure here, including one from changing the ACL, is swallowed and leaves
                // the folder's ACL as it was.
                Directory.SetAccessControl(dir, ds);
            }
            catch
            {
                // 例外無視
            }
        }

        /// <summary>
        /// ファイルバックアップ
        /// </summary>
        /// <param name="sourceFileName">バックアップ対象ファイル名(パス)</param>
        /// <param name="destFileName">バックアップファイル名(パス)</param>
        static private void FileBackup(string sourceFileName, string destFileName)
        {
            try
            {
                // Rotates only when the log exists and is at least 0x80000 bytes (524,288); a 300
                // KB log is left in place.
                if (File.Exists(sourceFileName) &&
                    new FileInfo(sourceFileName).Length >= MaxFileSize)
                {
                    //ログファイルが規定以上大きくなっていたら、ログファイルを書き換え退避(上書き保存)
                    if (File.Exists(destFileName))
                    {
                        // File.Replace moves the current log onto the backup name; with no third
                        // path given, the old backup is discarded.
                        File.Replace(sourceFileName, destFileName, null);
                    }
                    else
                    {
                        // With no backup yet, a plain move is enough; File.Move throws if the
                        // destination already exists.
                        File.Move(sourceFileName, destFileName);
                    }
                }
            }
            catch 
            {
                // 例外無視
            }
        }

        /// <summary>
        /// ファイルからログ出力モードを取得する
        /// </summary>
        static private void CheckFile()
        {
            // An exception anywhere in this block sets LogMode to off, discarding the bits already
            // read from the registry.
            try
            {
                // The trace marker file turns on file output plus Info, Trace, Warn and Error.
                string TraceFile = Path.Combine(CommonPath.GetApplicationDataFolderPath(), TraceFileName);
                if (File.Exists(TraceFile))
                {
                    LogMode |= (LogModeFile | LogModeInfo0 | LogModeTrace0 | LogModeWarn0 | LogModeError0);
                }
                string DebugFile = Path.Combine(CommonPath.GetApplicationDataFolderPath(), DebugFileName);
                // The debug marker adds Debug to that set, so having both files gives the same
                // mode as the debug file alone.
                if (File.Exists(DebugFile))
                {
                    LogMode |= (LogModeFile | LogModeInfo0 | LogModeTrace0 | LogModeWarn0 | LogModeError0 | LogModeDebug0);
                }
            }
            catch (Exception)
            {
                //例外なので、出力なしとして処理
                LogMode = LogModeOff;
                return;
            }
        }

        /// <summary>
        /// OSやアプリケーションの情報出力
        /// </summary>
        static private void OutputInformation()
        {
            // Each line goes through Info, so this block appears only when the Info bit is set; it
            // runs once per process, from the static constructor.
            Info("Application version        : " + System.Windows.Forms.Application.ProductVersion);
            Info("Application process is x64 : " + Environment.Is64BitProcess.ToString());
            Info("Windows Version            : " + Environment.OSVersion);
            Info("Windows Service Pack       : " + Environment.OSVersion.ServicePack);
            Info("Windows Process is x64     : " + Environment.Is64BitOperatingSystem.ToString());
            Info(".Net Framework version     : " + Environment.Version);
        }

        /// <summary>
        /// 結果出力
        /// </summary>
        /// <param name="Message">出力メッセージ</param>
        /// <param name="Mode">LogModeチェック対象</param>
        static private void CommonWriteLineIf(this string Message, int Mode=LogModeOff)
        {
            // 万が一デバッグログ出力エラーが発生した場合には例外を無視する。
            // →デバッグログのために通常の運用が止まっては本末転倒になるので、無視する
            try
            {
                // 処理時間取得
                string log_msg = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " : " + System.Threading.Thread.CurrentThread.Name + "(" + System.Threading.Thread.CurrentThread.ManagedThreadId + "): " + Message;
                // The line is formatted before the mode test, so that work is done even when the
                // line is dropped. An unnamed thread adds an empty name, giving " : (7): msg"
                // after the time. With the default Mode of 0, the test is always false.
                System.Diagnostics.Trace.WriteLineIf((LogMode & Mode) != LogModeOff, log_msg);
            }
            catch (Exception)
            {
                //例外なので、出力なしとして処理
            }
        }

        /// <summary>
        /// Infoメッセージ用出力API
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        static public void Info(string msg) 
        {
            // Every level method funnels into CommonWriteLineIf with its own bit.
            CommonWriteLineIf(msg, LogModeInfo0);
        }

        /// <summary>
        /// Traceメッセージ用出力API
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        static public void Trace(string msg)
        {
            CommonWriteLineIf(msg, LogModeTrace0);
        }

        /// <summary>
        /// Traceメッセージ用出力API(引数付き)
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        /// <param name="args">メッセージ引数</param>
        static public void Trace(string msg, params Object[] args)
        {
            // Arguments are joined into the text, e.g. Trace("Open", "D:", 5) logs "Open(D:, 5)".
            CommonWriteLineIf(msg + "(" + string.Join(", ", args) + ")", LogModeTrace0);
        }



        /// <summary>
        /// 警告(Warn)メッセージ用出力API
        /// </summary>
        /// <param name="e">出力例外情報</param>
        static public void Trace(Exception e)
        {
            // This overload logs at Warn level, with the message and stack trace on separate
            // lines.
            Warn(e.Message + Environment.NewLine + e.StackTrace);
        }

        /// <summary>
        /// 警告(Warn)メッセージ用出力API
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        static public void Warn(string msg)
        {
            CommonWriteLineIf(msg, LogModeWarn0);
        }

        /// <summary>
        /// 警告(Warn)メッセージ用出力API(引数付き)
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        /// <param name="args">メッセージ引数</param>
        static public void Warn(string msg, params Object[] args)
        {
            // Same joining as Trace(string, params), at Warn level.
            CommonWriteLineIf(msg + "(" + string.Join(", ", args) + ")", LogModeWarn0);
        }

        /// <summary>
        /// 警告(Warn)メッセージ用出力API
        /// </summary>
        /// <param name="e">出力例外情報</param>
        static public void Warn(Exception e)
        {
            // Same text as Trace(Exception), without the exception type.
            Warn(e.Message + Environment.NewLine + e.StackTrace);
        }


        /// <summary>
        /// エラーメッセージ用出力API
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        static public void Error(string msg)
        {
            CommonWriteLineIf(msg, LogModeError0);
        }

        /// <summary>
        /// エラーメッセージ用出力API
        /// </summary>
        /// <param name="e">出力例外情報</param>
        static public void Error(Exception e)
        {
            // Adds the full type name first, so an IOException line starts with
            // "System.IO.IOException:".
            Error(e.GetType().FullName + ":" + e.Message + Environment.NewLine + e.StackTrace);
        }
        

        /// <summary>
        /// デバッグメッセージ用出力API
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        static public void Debug(string msg)
        {
            // Written only when bit 16 is set, by the registry value or by the debug marker file.
            CommonWriteLineIf(msg, LogModeDebug0);
        }

        /// <summary>
        /// デバッグメッセージ用出力API(引数付き)
        /// </summary>
        /// <param name="msg">出力メッセージ</param>
        /// <param name="args">メッセージ引数</param>
        static public void Debug(string msg, params Object[] args)
        {
            CommonWriteLineIf(msg + "(" + string.Join(", ", args) + ")", LogModeDebug0);
        }

        /// <summary>
        /// デバッグ用ダンプ
        /// </summary>
        /// <param name="Data">データ配列</param>
        static public void DebugDump(this byte[] Data)
        {
            // 万が一デバッグログ出力エラーが発生した場合には例外を無視する。
            // →デバッグログのために通常の運用が止まっては本末転倒になるので、無視する
            try
            {
                // タイムスタンプ
                DateTime dt = DateTime.Now;

                // 保存先フォルダに
                string dumpDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
                                 + Path.DirectorySeparatorChar + TraceLibConfing.DebugLogDirectory;
                // フォルダが無かったら作成する
                Directory.CreateDirectory(dumpDir);

                // ファイル名
                string dumpFileName = dumpDir + Path.DirectorySeparatorChar +
                                      "DUMP_" + dt.Year.ToString("0000") +
                                      dt.Month.ToString("00") +
                                      dt.Day.ToString("00") + "_" +
                                      dt.Hour.ToString("00") +
                                      dt.Minute.ToString("00") +
                                      dt.Second.ToString("00") + "_" +
                                      dt.Millisecond.ToString("0000") +
                                      ".bin";

                // データを保存する
                File.WriteAllBytes(dumpFileName, Data);
            }
            catch (Exception)
            {
                //例外なので、出力なしとして処理
            }
        }

        /// <summary>
        /// (旧)結果出力
        /// </summary>
        /// <param name="Message">出力メッセージ</param>
        [Obsolete("Please use the DebugWriteLineIf.")]
        static public void DebugWriteLine(this string Message)
        {
            // 万が一デバッグログ出力エラーが発生した場合には例外を無視する。
            // →デバッグログのために通常の運用が止まっては本末転倒になるので、無視する
            try
            {
                // Writes to every Trace listener regardless of LogMode, with the time in the
                // current culture's default format.
                System.Diagnostics.Trace.WriteLine(System.DateTime.Now + " : " + Message);
            }
            catch (Exception)
            {
                //例外なので、出力なしとして処理
            }
        }
        #endregion //メソッド
    }
}
