/*
 * Holds fixed settings for fetching the update information file and builds the path of a per-user
 * settings file. That path is the application data folder from CommonPath, a directory separator,
 * and the last segment of the user profile folder path with ".xml" appended.
 */
using System;

namespace Sony.SDScanUtility.Config
{
    internal class SettingConfig
    {
        public const double FileVersion = 2;                         // 更新情報ファイルのファイルバージョン
        public const bool Popup = true;                              // 更新可能時のダイアログ表示
        public const bool AutoUpdateCheck = true;                    // 自動更新の確認実行
        public const string ServerName = " https://updates.example/sdscanutility/";       // 更新情報ファイルサーバー（FQDN）
        public const string FileName = "SDScanUtility_updinfo_win.xml";      // 更新情報ファイルファイル名
        /// <summary>
        /// 60 * 1000 = 60000 ms, so each fetch attempt may take up to 60 seconds.
        /// </summary>
        public const int TimeOut = 60 * 1000;                        // 更新情報ファイル取得処理、パッケージファイル取得処理のタイムアウト時間(ms)
        public const int Retry = 3;                                  // 更新情報ファイル取得処理、パッケージファイル取得処理のリトライ回数
        public const int Interval = 30 * 1000;                       // 更新情報ファイル取得処理、パッケージファイル取得処理のリトライ時間(ms)

        private static string GetSettingFileName()
        {
            return string.Format("{0}{1}", System.IO.Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), ".xml");
        }
        public static string GetSettingFilePath()
        {
            return string.Format("{0}{1}{2}", CommonPath.GetApplicationDataFolderPath(), System.IO.Path.DirectorySeparatorChar, GetSettingFileName());
        }
    }
}
