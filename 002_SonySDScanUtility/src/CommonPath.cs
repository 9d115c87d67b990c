/*
 * Builds the machine-wide data folder path by joining the CommonApplicationData folder, a company
 * folder and MediaScanUtility. TraceLib looks for its log-mode marker files there.
 */
using System;
using System.IO;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// 共通パスの管理
    /// </summary>
    class CommonPath
    {
        const string CompanyFolder = "Sony Corporation";   // 会社名のフォルダ名(インストーラで作成するフォルダと同じであること)
        const string ApplicationDataFolder = "MediaScanUtility"; // アプリケーションフォルダ名(インストーラで作成するフォルダと同じであること)

        /// <summary>
        /// アプリケーションデータフォルダのパスを取得
        /// </summary>
        /// <returns>アプリケーションデータフォルダのパス</returns>
        public static string GetApplicationDataFolderPath()
        {
            // No trailing separator is added, so callers join further names with Path.Combine.
            return
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + Path.DirectorySeparatorChar
                + CompanyFolder
                + Path.DirectorySeparatorChar
                + ApplicationDataFolder;
        }
    }
}
