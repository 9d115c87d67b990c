namespace Sony.SDScanUtility
{
    /// <summary>
    /// トレースメッセージ<br/>
    /// 
    /// 【注意！】<br/>
    /// ここに定義される文言は、絶対に直接参照してください。
    /// 他の名前空間でもここの定義・設定を参照すると、意図なく変更される可能性があります。
    /// 
    /// 【命名規則】<br/>
    /// 各クラスの名前＋_処理内容
    /// </summary>
    internal class TraceStringApplication
    {
        ///////////////////////////////////////
        //Program.cs
        /// <summary>
        /// 起動前に発生した例外メッセージ
        /// </summary>
        public const string Main_ErrorMessage1 = "Exception in Before start.";

        /// <summary>
        /// 起動中に発生した例外メッセージ
        /// </summary>
        public const string Main_ErrorMessage2 = "Exception in boot.";

        /// <summary>
        /// スレッド例外
        /// </summary>
        public const string Main_ThreadException = "ThreadException event has occurred.";

        ///////////////////////////////////////
        //MediaCheck.cs
        /// <summary>
        /// メディア情報解析時(Other)に発生したエラーメッセージ
        /// </summary>
        public const string MediaCheck_ErrorMessage1 = "An error occurred(Other) while getting media information.";

        /// <summary>
        /// メディア情報解析時(Service)に発生したエラーメッセージ
        /// </summary>
        public const string MediaCheck_ErrorMessage2 = "An error occurred(Service) while getting media information."; 

        /// <summary>
        /// メディア情報解析時(Cancel)に発生したエラーメッセージ
        /// </summary>
        public const string MediaCheck_ErrorMessage3 = "An error occurred(Cancel) while getting media information.";

        /// <summary>
        /// 処理がキャンセルされた。
        /// </summary>
        public const string MediaCheck_Canceld = "Getting media information canceled.";

        ///////////////////////////////////////
        //ServiceCheck.cs
        /// <summary>
        /// 処理がキャンセルされた。
        /// </summary>
        public const string ServiceCheck_Canceld = "Service check canceled.";

        /// <summary>
        /// サービス起動チェックでエラーが発生
        /// </summary>
        public const string ServiceCheck_ErrorMessage1 = "Could not check the service startup.";

        /// <summary>
        /// サービスリクエスト時（コマンド問合せ前）に発生したエラーメッセージ
        /// </summary>
        public const string ServiceRequest_ErrorMessage1 = "Servce check error happend before sending command.";

        /// <summary>
        /// サービスリクエスト時（コマンド問合せ中）に発生したエラーメッセージ
        /// </summary>
        public const string ServiceRequest_ErrorMessage2 = "Command sennding error.";

        /// <summary>
        /// サービスからエラーが返ってきた。
        /// </summary>
        public const string ServiceRequest_ErrorMessage3 = "The service returned an error.";
                
        ///////////////////////////////////////
        //BackgroundThread.cs

        /// <summary>
        /// バックグラウンドタスク開始
        /// </summary>
        public const string BackgroundTask_TaskStart = "Background task start.";

        /// <summary>
        /// バックグラウンドタスク終了
        /// </summary>
        public const string BackgroundTask_TaskEnd = "Background task end.";

        /// <summary>
        /// バックグラウンドタスクで発生した例外メッセージ
        /// </summary>
        public const string BackgroundTask_TaskException = "Exception occurred in Background task.";

        /// <summary>
        /// スレッド停止で発生した例外メッセージ
        /// </summary>
        public const string BackgroundTask_StopException = "Failed to stop  Background task.";

        ///////////////////////////////////////
        //DriveCheck.cs

        /// <summary>
        /// DriveCheck開始
        /// </summary>
        public const string DriveCheck_Start = "DriveCheck start.";

        /// <summary>
        /// DriveCheck終了
        /// </summary>
        public const string DriveCheck_End = "DriveCheck end.";

        ///////////////////////////////////////
        //ProgressViewModel.cs

        /// <summary>
        /// 処理がキャンセル
        /// </summary>
        public const string Progress_RunWorkerCompleted_Cancel = "IsProgress was canceled.";

        /// <summary>
        /// 例外発生
        /// </summary>
        public const string Progress_RunWorkerCompleted_Error = "IsProgress ended abnormally.";

        /// <summary>
        /// 処理正常終了
        /// </summary>
        public const string Progress_RunWorkerCompleted_Success =
            "IsProgress ended normally.";

        ///////////////////////////////////////
        //BackgroundThread.cs
        /// <summary>
        /// Drive情報
        /// </summary>
        public const string BackgroundThread_MediaEvent = "Drive Event:{0}/{1}/{2}";

        /// <summary>
        /// 処理スキップ！
        /// </summary>
        public const string BackgroundThread_No_Event = "There was no event in queue.";

        ///////////////////////////////////////
        //MultilingualUtility.cs
        /// <summary>
        /// 言語設定
        /// </summary>
        public const string MultilingualUtility_SelectLanguage = "Language : ";

        /// <summary>
        /// 言語設定時にエラーが発生した
        /// </summary>
        public const string MultilingualUtility_SelectLanguage_Error = "Language setting failed.";

        /// <summary>
        /// Cultureをログに出力
        /// </summary>
        public const string MultilingualUtility_CurrentCulture = "CurrentCulture {0}({1})";

        /// <summary>
        /// ユーザの言語設定取得時のデバッグ情報
        /// </summary>
        public const string MultilingualUtility_UserPreferredUILanguages_Infomation = "GetUserPreferredUILanguages returns {0} languages:";

        /// <summary>
        /// 言語のログ情報
        /// </summary>
        public const string MultilingualUtility_UserPreferredUILanguages_Language = "  - {0}";

        /// <summary>
        /// ユーザの言語設定取得時のエラー1
        /// </summary>
        public const string MultilingualUtility_UserPreferredUILanguages_Error1 = "GetUserPreferredUILanguages(1) returned {0}";

        /// <summary>
        /// ユーザの言語設定取得時のエラー2
        /// </summary>
        public const string MultilingualUtility_UserPreferredUILanguages_Error2 = "GetUserPreferredUILanguages(2) returned {0}";

        /// <summary>
        /// 管理者の言語設定取得時のデバッグ情報
        /// </summary>
        public const string MultilingualUtility_SystemPreferredUILanguages_Infomation = "GetSystemPreferredUILanguages returns {0} languages:";

        /// <summary>
        /// 言語のログ情報
        /// </summary>
        public const string MultilingualUtility_SystemPreferredUILanguages_Language = "  - {0}";

        /// <summary>
        /// 管理者の言語設定取得時のエラー1
        /// </summary>
        public const string MultilingualUtility_SystemPreferredUILanguagesError1 = "GetSystemPreferredUILanguages(1) returned {0}";

        /// <summary>
        /// 管理者の言語設定取得時のエラー2
        /// </summary>
        public const string MultilingualUtility_SystemPreferredUILanguagesError2 = "GetSystemPreferredUILanguages(1) returned {0}";

        ///////////////////////////////////////
        //MainFormController.cs
        /// <summary>
        /// 画面表示エラー
        /// </summary>
        public const string MainFormController_ShowMainForm = "Exception occurred in the ShowMainForm." ;

        /// <summary>
        /// 画面破棄エラー
        /// </summary>
        public const string MainFormController_CloseMainForm = "Exception occurred in the CloseMainForm.";

        /// <summary>
        /// ドライブ一覧更新エラー
        /// </summary>
        public const string MainFormController_UpdateDriveList = "Exception occurred in the UpdateDriveList.";

        /// <summary>
        /// メディア情報更新エラー
        /// </summary>
        public const string MainFormController_UpdateMediaInformation = "Exception occurred in the UpdateMediaInformation.";

        /// <summary>
        /// サービス状態更新エラー
        /// </summary>
        public const string MainFormController_GetStatus = "Exception occurred in the GetStatus.";

        ///////////////////////////////////////
        //AboutDlg.cs
        /// <summary>
        /// OKボタン押下エラー
        /// </summary>
        public const string AboutDlg_OKButtonClickError = "[Version]Exception occurred in the OK Button.";

        ///////////////////////////////////////
        //SettingUtil.cs
        /// <summary>
        /// 無効な設定情報種別.XML データがない
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_XML = "[XML]Xml is null.";

        /// <summary>
        /// 無効な設定情報種別.バージョン不一致
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Version = "[XML]Version mismatch.";

        /// <summary>
        /// 無効な設定情報種別.XML Data がない
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Data = "[XML]Data is null.";

        /// <summary>
        /// 無効な設定情報種別.XML User がない
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_User = "[XML]User is null.";

        /// <summary>
        /// 無効な設定情報種別.XML Drive がない
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Drive = "[XML]Drive is null.";

        /// <summary>
        /// 無効な設定情報種別.XML Update がない
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Update = "[XML]Update is null.";

        /// <summary>
        /// 無効な設定情報種別.XML ServerName
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_ServerName = "[XML]ServerName is invalid.";

        /// <summary>
        /// 無効な設定情報種別.XML FileName
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_FileName = "[XML]FileName is invalid.";

        /// <summary>
        /// 無効な設定情報種別.XML URI
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_URI = "[XML]URI is invalid.";

        /// <summary>
        /// 無効な設定情報種別.XML TimeOut
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_TimeOut = "[XML]TimeOut is invalid.";

        /// <summary>
        /// 無効な設定情報種別.XML Retry
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Retry = "[XML]Retry is invalid.";

        /// <summary>
        /// 無効な設定情報種別.XML Interval
        /// </summary>
        public const string SettingUtil_XML_InvalidKey_Interval = "[XML]Interval is invalid.";

        /// <summary>
        /// 無効な設定情報種別.設定情報null
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_Info = "[DATA]Information is null.";

        /// <summary>
        /// 無効な設定情報種別.ユーザ設定null
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_User = "[DATA]User is null.";

        /// <summary>
        /// 無効な設定情報種別.更新設定null
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_Update = "[DATA]Update is null.";

        /// <summary>
        /// 無効な設定情報種別.ServerName
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_ServerName = "[DATA]ServerName is invalid.";

        /// <summary>
        /// 無効な設定情報種別.FileName
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_FileName = "[DATA]FileName is invalid.";

        /// <summary>
        /// 無効な設定情報種別.TimeOut
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_TimeOut = "[DATA]TimeOut is invalid.";

        /// <summary>
        /// 無効な設定情報種別.Retry
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_Retry = "[DATA]Retry is invalid.";

        /// <summary>
        /// 無効な設定情報種別.Interval
        /// </summary>
        public const string SettingUtil_DATA_InvalidKey_Interval = "[DATA]Interval is invalid.";

        /// <summary>
        /// 設定ファイル読み込み時に例外発生
        /// </summary>
        public const string SettingUtil_LoadSettings_Exception = "Exception occurred while loading configuration file.";

        /// <summary>
        /// 設定ファイル保存時に例外発生
        /// </summary>
        public const string SettingUtil_SaveSetting_Exception = "Exception occurred while saving configuration file.";

        ///////////////////////////////////////
        //HideForm.cs
        /// <summary>
        /// 起動時エラー
        /// </summary>
        public const string HideForm_Load_Exception = "[Hide]Exception occurred in Load event.";

        /// <summary>
        /// 終了時エラー
        /// </summary>
        public const string HideForm_FormClosed_Exception = "[Hide]Exception occurred in FormClosed event.";

        /// <summary>
        /// タスクトレイアイコン破棄エラー
        /// </summary>
        public const string HideForm_DisposeTaskTrayIcon_Exception =  "[Hide]Exception occurred in dispose icon.";

        /// <summary>
        /// メインウィドウ表示エラー
        /// </summary>
        public const string HideForm_OpenToolStripMenuItem_Click_Exception =  "[Hide]Exception occurred in open Main Windows on toolstrip.";

        /// <summary>
        /// 終了エラー
        /// </summary>
        public const string HideForm_ExitToolStripMenuItem_Click_Exception =  "[Hide]Exception occurred in exit on toolstrip.";

        /// <summary>
        /// 接続通知エラー
        /// </summary>
        public const string HideForm_ShowBalloonTipCore_Click_Exception =  "[Hide]Exception occurred in show balloon.";

        /// <summary>
        /// タスクトレイアイコン更新エラー
        /// </summary>
        public const string HideForm_UpdateTaskTrayIconCore_Exception =  "[Hide]Exception occurred in icon update.";

        /// <summary>
        /// タスクトレイアイコンクリックエラー
        /// </summary>
        public const string HideForm_TaskTrayIcon_DoubleClick_Exception =  "[Hide]Exception occurred in icon click event.";

        /// <summary>
        /// Windows アイテムの挿入
        /// </summary>
        public const string WndProc_WM_SHNOTIFY_SHCNE_MEDIAINSERTED =  "WM_SHNOTIFY-SHCNE_MEDIAINSERTED : ";

        /// <summary>
        /// Windows アイテムの削除
        /// </summary>
        public const string WndProc_WM_SHNOTIFY_SHCNE_MEDIAREMOVED =  "WM_SHNOTIFY-SHCNE_MEDIAREMOVED : ";

        /// <summary>
        /// 新しいデバイスが認識された
        /// </summary>
        public const string WndProc_WM_DEVICECHANGE_DBT_DEVICEARRIVAL =  "WM_DEVICECHANGE-DBT_DEVICEARRIVAL : ";

        /// <summary>
        /// デバイスの削除
        /// </summary>
        public const string WndProc_WM_DEVICECHANGE_DBT_DEVICEREMOVECOMPLETE =  "WM_DEVICECHANGE-DBT_DEVICEREMOVECOMPLETE : ";

        ///////////////////////////////////////
        //MainForm.cs
        /// <summary>
        /// ドライブリスト選択切替イベントで例外発生
        /// </summary>
        public const string MainForm_DriveListComboBox_SelectedIndexChanged_Exception = "[Main]Exception occurred in SelectedIndexChanged event.";

        /// <summary>
        /// 開始ボタン押下イベントで例外発生
        /// </summary>
        public const string MainForm_StartButton_Click_Exception = "[Main]Exception occurred in start button click event.";

        /// <summary>
        /// 開始ボタン有効イベントで例外発生
        /// </summary>
        public const string MainForm_SetEnabled_Exception = "[Main]Exception occurred in start button enable event.";

        /// <summary>
        /// 閉じるボタン押下イベントで例外発生
        /// </summary>
        public const string MainForm_CloseButton_Click_Exception = "[Main]Exception occurred in close button click event.";

        /// <summary>
        /// チェック状態切替イベントで例外発生
        /// </summary>
        public const string MainForm_AutomaticNotificationCheckBox_CheckedChanged_Exception = "[Main]Exception occurred in CheckedChanged event.";

        /// <summary>
        /// 終了メニュー押下イベントで例外発生
        /// </summary>
        public const string MainForm_exitMenuItem_Click_Exception = "[Main]Exception occurred in exit event.";

        /// <summary>
        /// ヘルプメニュー押下イベントで例外発生
        /// </summary>
        public const string MainForm_howtouseMenuItem_Click_Exception = "[Main]Exception occurred in help event.";

        /// <summary>
        /// アップデートメニュー押下イベントで例外発生
        /// </summary>
        public const string MainForm_manualupdateMenuItem_Click_Exception = "[Main]Exception occurred in manual update event.";

        /// <summary>
        /// 自動アップデートメニュー押下イベントで例外発生
        /// </summary>
        public const string MainForm_autoupdateMenuItem_Click_Exception = "[Main]Exception occurred in automatic update event.";

        /// <summary>
        /// アプリケーションバージョンメニュー押下イベントで例外発生
        /// </summary>
        public const string MainForm_aboutMenuItem_Click_Exception = "[Main]Exception occurred in version event.";

        /// <summary>
        /// ドライブ一覧登録時に例外発生
        /// </summary>
        public const string MainForm_UpdateDriveList = "[Main]Exception occurred in drive list update.";

        /// <summary>
        /// メディア情報登録時に例外発生
        /// </summary>
        public const string MainForm_UpdateMediaInformation = "[Main]Exception occurred in meida information update.";

        ///////////////////////////////////////
        //AutoUpdateCheckResultForm.cs
        /// <summary>
        /// アップデート確認リンク先を開く処理が成功(更新あり)
        /// </summary>
        public const string AutoUpdateCheckResultForm_OKButton_Click_1 = "[Result]Auto update complete and open url.";

        /// <summary>
        /// アップデート確認リンク先を開く処理が成功(更新なし)
        /// </summary>
        public const string AutoUpdateCheckResultForm_OKButton_Click_2 = "[Result]Auto update complete and not open url.";

        /// <summary>
        /// OKボタンのクリックでエラー発生
        /// </summary>
        public const string AutoUpdateCheckResultForm_OKButton_Click_Exception = "[Result]Exception occurred in ok botton event.";

        ///////////////////////////////////////
        //ProgressForm.cs
        /// <summary>
        ///クローズイベントで例外発生
        /// </summary>
        public const string ProgresForm_FormClosing_Exception = "[Progress]Exception occurred in closing event.";

        /// <summary>
        /// キャンセルボタンクリックイベントで例外発生
        /// </summary>
        public const string ProgresForm_Cancel_Button_Click_Exception = "[Progress]Exception occurred in cancel botton event.";

        /// <summary>
        /// キャンセル処理イベントで例外発生
        /// </summary>
        public const string ProgresForm_DoCancel_Exception = "[Progress]Exception occurred in cancel event.";

        /// <summary>
        /// キャンセル処理(Core)イベントで例外発生
        /// </summary>
        public const string ProgresFormDoCancelCore_Exception = "[Progress]Exception occurred in cancel event(core).";

        /// <summary>
        /// 処理完了イベントで例外発生
        /// </summary>
        public const string ProgresForm_ProgressWorker_RunWorkerCompleted_Exception = "[Progress]Exception occurred in completed event.";
    }
}
