/*
 * Runs the update check through one shared instance in two modes. Automatic checks run from a
 * timer with the member Downloader and show a modeless result form when a newer version is
 * published. Manual checks ask first, then run on a BackgroundWorker behind a modal progress form
 * with their own Downloader and report the outcome in a message box. Both modes poll
 * Downloader.IsBusy, cancel on a stalled transfer or an oversized file, then use ResultCheck to
 * turn failures into DownloadException and parse the XML, and VersionJudgement to compare with the
 * running assembly. A lock-guarded flag keeps automatic checks paused during a manual one.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

#nullable enable

namespace Sony.SDScanUtility
{
    #region DefaultUpdateInformation
    /// <summary>
    /// 初期値定義
    /// </summary>
    class DefaultUpdateInformation
    {


        public DefaultUpdateInformation()
        {
        }


        public static readonly int[] FormatVersion = { 1, 0 };
        public static readonly string[] URIStarts = { "https://" };
        public static readonly string[] URIEnds = { "/" };
    }
    #endregion

    #region UpdateInformation
    /// <summary>
    /// Updateチェック結果格納用クラス
    /// </summary>
    internal class UpdateInformation
    {
        #region プロパティ
        /// <summary>
        /// UpdateInformation.xmlのバージョン
        /// </summary>
        public String FormatVersion { get; set; }
        /// <summary>
        /// Update情報リリース日
        /// </summary>
        public String LastUpdate { get; set; }
        /// <summary>
        /// 最新版アプリバージョン
        /// </summary>
        public int[] ApplicationVersion { get; set; }
        /// <summary>
        /// 最新版リリース日
        /// </summary>
        public String ReleaseDate { get; set; }
        /// <summary>
        /// ダウンロードURI
        /// </summary>
        public String DownloadURI { get; set; }
        #endregion

        public UpdateInformation()
        {
        }

        /// <summary>
        /// Reads nested elements without null checks, so a file missing AppInfo, Ver, Distributions
        /// or Distribution2 makes this constructor throw NullReferenceException.
        /// </summary>
        public UpdateInformation(UpdateInformationXML xml)
        {
            this.FormatVersion = xml.Version;
            this.LastUpdate = xml.LastUpdate;
            // XMLUtility.VersionSplit splits the Value text into integer parts, and
            // VersionJudgement later reads the first three of them.
            this.ApplicationVersion = XMLUtility.VersionSplit(xml.AppInfo.Ver.Value, 0);
            this.ReleaseDate = xml.AppInfo.Ver.ReleaseDate;
            this.DownloadURI = xml.Distributions.Distribution2.URI;
        }
    }
    #endregion

    #region UpdateProcess
    /// <summary>
    /// Only reachable through Instance, so automatic and manual checks share one flag, one lock and
    /// one member Downloader.
    /// </summary>
    public class UpdateController //Singleton
    {
        /// <summary>
        /// シングルトンなClassのInstanceを_Instanceに入れる
        /// </summary>
        static private UpdateController _Instance = new UpdateController();

        #region Updateのパラメータ
        /// <summary>
        /// ダウンロード進捗チェック間隔 : かつ、更新チェック画面10秒表示のカウント用(5回分)、アプリバージョン解析等ステータス表示チェック用
        /// </summary>
        const int DownloadCheckInterval = 500; //ms
        /// <summary>
        /// Serves two purposes: messages are pumped on every eleventh polling pass, and it is the
        /// factor that turns a 0–100 download percentage into 0–1000 progress units.
        /// </summary>
        const int DoEventsRetryCount = 10; //10回に1回DoEvents
                                           /// <summary>
                                           /// 手動チェック
                                           /// 進捗バー最大値
                                           /// </summary>
        const int DownloadProgressMax = 1500; //※要素項目の[300+0～100]に10を乗じている + 100と[300+100*10]
        /// <summary>
        /// Minimum time in ms the manual progress form stays up. The padding step near the end of
        /// ProgressDlg_ManualUpdate uses it.
        /// </summary>
        const int DownloadProgressMinTime = 10000; //10秒経過させることで、ステータスバー表示を認識できるようにする

        /// <summary>
        /// ダウンロードしてくる、UpdateInformation.xmlの最大値（Byte）
        /// </summary>
        public const int UpdateInformationMaxSize = 1048576;//1MByte


        #endregion

        #region メンバ
        /// <summary>
        /// Check用のテストボタン等から更新チェックしたいURIが変わる場合用を考慮した場合、メンバで定義しておくほうが良い
        /// </summary>
        private UpdateTimer UpdateTimerObj = null;
        /// <summary>
        /// Check用のテストボタン等から更新チェックしたいURIが変わる場合用を考慮した場合、メンバで定義しておくほうが良い
        /// </summary>
        private Downloader? DownloaderObj = null;
        /// <summary>
        /// Autoチェックの結果出力をModelessで出力する際の、OwnerFormを指定する
        /// </summary>
        private System.Windows.Forms.IWin32Window? OwnerForAuto = null;
        /// <summary>
        /// Auto Process
        /// </summary>
        private bool _AutoUpdateEnable = true;
        /// <summary>
        /// Guards _AutoUpdateEnable and AUCRForm. The polling loops in AutoUpdate read
        /// _AutoUpdateEnable directly without taking it.
        /// </summary>
        private object AutoUpdateEnableLock = new object();
        private AutoUpdateCheckResultForm? AUCRForm = null; //AboutForm Exit関連(AutoUpdateCheckResultFormForceClose())にて利用
        /// <summary>
        /// ManualStop Process
        /// </summary>
        bool ManualUpdateStopFlag = false;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 間違って、コンストラクタ呼ばないように「private」に設定、
        /// シングルトンの場合、コンストラクタは「private」で良い。（この場合、継承クラスを作ることが無いので、コンストラクタは1つで良い）
        /// </summary>
        private UpdateController()
        {
            // private で宣言することにより、間違えてコンストラクタを使わないようにする
            if (this.UpdateTimerObj == null) { this.UpdateTimerObj = new UpdateTimer(); }
            // The member Downloader is reused by every automatic check and disposed after each
            // one. Later use still works because each DownloadString builds a fresh web client.
            if (this.DownloaderObj == null) { this.DownloaderObj = new Downloader(); }
        }


        /// <summary>
        /// 新規にインスタンスを生成せずに、他メソッドから本Classを用いる場合用にInstanceを渡す
        /// </summary>
        public static UpdateController Instance
        {
            get
            {
                return _Instance;
            }
        }
        #endregion

        #region AutoProcessController
        /// <summary>
        /// AutoUpdateCheckを開始する
        /// </summary>
        public void AutoUpdateStart(IWin32Window owner)
        {
            try
            {
                this.OwnerForAuto = owner;
                // Hands AutoUpdate to the timer with the configured interval. The owner is kept
                // for the modeless result form.
                this.UpdateTimerObj.Start(this.AutoUpdate, SettingUtil.CurrentSetting.Update.Interval);
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                throw ex; //Caller Threadで結果制御とする
            }
        }

        /// <summary>
        /// AutoUpdateCheckを中止させる
        /// </summary>
        public void RequestAutoUpdateStop()
        {
            //ダウンロード中のもの（MessageQueueが詰まってくるため）も止める
            try
            {
                // Cancels first so that a download in progress ends and clears IsBusy, then stops
                // the timer. Each step's failure is only logged, so the other step still runs.
                this.DownloaderObj.Cancel();
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                //エラー発生は無視して、先へ進める
            }
            try
            {
                this.UpdateTimerObj.Stop();
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
            }
        }
        #endregion

        #region ManualProcessController
        public void ManualUpdateStart(IWin32Window owner)
        {
            try
            {
                // Also sets _AutoUpdateEnable false, so no automatic check runs beside the manual
                // one; AutoUpdateEnable below sets it back.
                AutoUpdateCheckResultFormForceClose();
                //手動チェックするか、確認ダイアログ
                ManualUpdateStopFlag = false;
                // Runs the check only on Yes. On No, control falls through and automatic checks
                // are re-enabled straight away.
                if (MessageBox.Show(owner,
MultilingualResource.MultilingualResource.ManualUpdate_PriorMessage1 + Environment.NewLine +
MultilingualResource.MultilingualResource.ManualUpdate_PriorMessage2,
MultilingualResource.MultilingualResource.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    //OwnerForProgress用のダイアログ情報をたせば、モーダルになるProgresFormを表示して、マルチスレッドができる
                    ProgresForm pf = new ProgresForm();
                    // param is given to Setup along with ProgressDlg_ManualUpdate. That method
                    // reads it back from DoWorkEventArgs.Argument and uses Owner, the progress
                    // form, to marshal message boxes onto it with Invoke.
                    ManualUpdateParam param = new ManualUpdateParam();
                    param.Owner = pf;//pfを渡しておけば、マルチスレッド内から、このモーダルを閉じれる。

                    //進捗バー表示と、BackGroudWorker地点表示
                    pf.Setup(this.ProgressDlg_ManualUpdate, null, param,
                        MultilingualResource.MultilingualResource.ManualUpdate_Running,
                    0, DownloadProgressMax);
                    pf.StartPosition = FormStartPosition.CenterParent;
                    // ShowDialog blocks until the progress form closes, so automatic checks are
                    // re-enabled only after the manual check is over.
                    pf.ShowDialog(owner);
                }

                AutoUpdateEnable();
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                throw ex;
            }
        }


        public void ManualUpdateStop()
        {
            // Only sets a flag. The manual worker checks it at each cancellation point and throws
            // OperationCanceledException there.
            ManualUpdateStopFlag = true;
        }

        public void CleanUp()
        {
            // Stops automatic checks and flags a running manual check, but does not wait for
            // either to end.
            this.RequestAutoUpdateStop();
            this.ManualUpdateStop();
        }






        #endregion

        #region Updateのコア部
        /// <summary>
        /// 更新チェック、あるかなし
        /// </summary>
        private bool AutoUpdate()
        {
            TraceLib.Debug("AutoUpdate start.");
            bool ret = true;
            try
            {
                // Skips quietly in three cases: automatic checks are paused or a result form is
                // still visible, a previous download is still running, or the user has turned
                // automatic checks off.
                if (!this.IsAutoUpdateEnable()) { return true; }
                if (this.DownloaderObj!.IsBusy == true) { return true; }
                if (!SettingUtil.CurrentSetting.User.AutoUpdateCheck)
                {
                    TraceLib.Debug("AutoUpdate skip.");
                    return true;//Settingファイルでスキップ
                }


                // Without a network the check is only logged, and the finally block still disposes
                // the downloader.
                if ((this.DownloaderObj != null) && (this.DownloaderObj.IsNetworkAvailable() == true))
                {
                    #region アップデートサーバーからダウンロード開始
                    //毎度インスタンスを再生しても良いが、処理を毎度除するので、仕切り直す。（エラー耐性が強いはず）
                    this.DownloaderObj.DownloadString(SettingUtil.CurrentSetting.Update.URI,
                SettingUtil.CurrentSetting.Update.TimeOut,
                SettingUtil.CurrentSetting.Update.Retry);

                    //矢印が一定時間止まれば、UpdateServerからの応答が無いとする。
                    DateTime timer_st = DateTime.Now;
                    Int64 BytesReceivedTemp = 0;
                    int retryDo = 0;
                    // Polls every DownloadCheckInterval (500 ms) until the completion handler
                    // clears IsBusy. With DoEvents on every eleventh pass, pending window messages
                    // are handled about every 5.5 seconds.
                    while (this.DownloaderObj!.IsBusy == true) //Download中の場合待つ（ProgressBar表示はしない）
                    {
                        //10回ファイルダウンロード状態を見に来たら、アプリケーションの処理を優先するためにメッセージを受け取る
                        if (retryDo++ >= DoEventsRetryCount) { TraceLib.Debug("DoEvents"); Application.DoEvents(); retryDo = 0; }
                        //NetworkのProc中にAutoUpdateチェックボックスをオフにしたら、中止したいのでCheck
                        if (this._AutoUpdateEnable == false)
                        {
                            // Cancelling before throwing ends the request, so the next timer tick
                            // does not find the downloader still busy and skip.
                            this.DownloaderObj.Cancel(); //IsBusyがtrueになるBackGroundのため。
                            throw new AutoUpdateDisableException();

                        }
                        #region ダウンロード状態表示（タイムアウトチェック)

                        // The timer restarts whenever BytesReceived changes, so TimeOut limits
                        // silence rather than total time. For example, with TimeOut 10000, a
                        // transfer that gains bytes every few seconds never times out.
                        if (BytesReceivedTemp == this.DownloaderObj.BytesReceived) //Streamの受信サイズが増えていなければ、経過時間をチェック
                        {
                            if ((DateTime.Now - timer_st).TotalMilliseconds >= SettingUtil.CurrentSetting.Update.TimeOut)
                            {
                                this.DownloaderObj!.Cancel(); //IsBusyがtrueになるBackGroundのため。
                                throw new DownloadException(DownloadStatus.TimeOut);
                            }
                        }
                        else //Streamの受信サイズが増えていたら、経過時間をResetし、Streamの受信サイズを取る
                        {
                            timer_st = DateTime.Now;
                            BytesReceivedTemp = this.DownloaderObj.BytesReceived;
                        }

                        // Checked during the transfer so that an announced size of
                        // UpdateInformationMaxSize or more is cancelled early. An unknown length,
                        // reported as -1, passes.
                        if (this.DownloaderObj!.TotalBytesToReceive >= UpdateInformationMaxSize)
                        {
                            this.DownloaderObj!.Cancel(); //IsBusyがtrueになるBackGroundのため。
                            throw new DownloadException(DownloadStatus.DataSizeOver);
                        }

                        #endregion
                        System.Threading.Thread.Sleep(DownloadCheckInterval);
                    }

                    // Repeated after the loop because completion can clear IsBusy before the
                    // in-loop check sees the final size.
                    if (this.DownloaderObj!.TotalBytesToReceive >= UpdateInformationMaxSize)
                    {
                        throw new DownloadException(DownloadStatus.DataSizeOver);
                    }

                    UpdateInformation? info;
                    //ダウンロードの結果からのチェック
                    info = this.ResultCheck(this.DownloaderObj); //throw DownloadException


                    //NetworkのProc中にAutoUpdateチェックボックスをオフにしたら、中止したいのでCheck
                    if (!this._AutoUpdateEnable) { throw new AutoUpdateDisableException(); }


                    //アップデートの結果の表示
                    if (UpdateController.VersionJudgement(info.ApplicationVersion) == VersionStatus.New)
                    {
                        this.AutoUpdateCheckResultFormShow(info);
                    }
                    #endregion
                }
                else
                {
                    #region アップデートを行えない
                    TraceLib.Error("Network is not available.");
                    #endregion
                }
            }
            catch (AutoUpdateDisableException aue)
            {
                TraceLib.Error(aue);
            }
            catch (DownloadException dwe)
            {
                // GetUpdateStatus reads the exception's Response for web statuses. Any failure
                // while building the code is dropped, so the exception itself is still logged.
                try
                {
                    UpdateStatus updateStatus = this.GetUpdateStatus(dwe);
                    TraceLib.Error("AutoUpdate DownloadException:" + updateStatus.ToString());
                }
                catch
                {
                    //NOP
                }
                TraceLib.Error(dwe);
            }
            catch (Exception ex)
            {
                try
                {
                    UpdateStatus updateStatus = this.GetUpdateStatus(ex);
                    TraceLib.Error("AutoUpdate Exception:" + updateStatus.ToString());
                }
                catch
                {
                    //NOP
                }
                TraceLib.Error(ex);
            }
            finally
            {
                // Runs on every exit, including the early returns at the top, so the downloader's
                // client is disposed even when no download started.
                if (this.DownloaderObj != null) //自動チェック時Taskキャンセルで、チェック途中で強制終了した場合は、ここを通る。
                {
                    this.DownloaderObj.Dispose();
                }
                TraceLib.Debug("AutoUpdate end.");
            }
            return ret;
        }



        /// <summary>
        /// 更新チェック、あるかなし
        /// </summary>
        private void ProgressDlg_ManualUpdate(object sender, DoWorkEventArgs? e)
        {
            TraceLib.Debug("ProgressDlg_ManualUpdate start.");
            Downloader? downloader = null; //MemberではなくBackgroundWorkerの中で使うため、Memberでインスタンスを作る必要は無い
            try
            {
                BackgroundWorker bw = (BackgroundWorker)sender;
                // Argument is the ManualUpdateParam passed to ProgresForm.Setup, and its Owner is
                // the progress form itself.
                ManualUpdateParam param = (ManualUpdateParam)e!.Argument!;

                DateTime stTime = DateTime.Now; // プログレスバーを10秒表示させるためのタイマ

                // Progress steps: 100 at start, 200 after the network check, 300 once the download
                // has started, 300 to 1300 during the transfer, 1300 to 1400 while padding, and
                // 1500 at the end.
                bw.ReportProgress(100);

                //Downloader Instance取得
                downloader = new Downloader(); //Memberではなく、この更新作業だけで使用するスコープに置くほうが良い。

                // Cancellation is checked between steps because the BackgroundWorker cannot
                // interrupt this method. Each check throws OperationCanceledException, whose
                // handler shows no message.
                if (bw.CancellationPending || ManualUpdateStopFlag)
                { //キャンセルをチェック
                    throw new OperationCanceledException();
                }

                //ネットワーク接続をチェック
                if (downloader.IsNetworkAvailable() == false)
                {
                    // A missing network goes through the DownloadException path, so the user sees
                    // the NotConnect status code.
                    throw new DownloadException(DownloadStatus.NotConnect);
                }
                bw.ReportProgress(200);

                if (bw.CancellationPending || ManualUpdateStopFlag)
                { //キャンセルをチェック
                    throw new OperationCanceledException();
                }

                #region アップデートサーバーからダウンロード開始（UpdateInformation.xml）
                downloader.DownloadString(SettingUtil.CurrentSetting.Update.URI,
                SettingUtil.CurrentSetting.Update.TimeOut,
                SettingUtil.CurrentSetting.Update.Retry);
                #endregion
                bw.ReportProgress(300);
                TraceLib.Debug("300");
                //ダウンロードの完了で、プログレスバーを100%。[300+0～100]に10を乗じて、一定流れるように調整
                #region ダウンロードの結果からのチェック
                //矢印が一定時間止まれば、UpdateServerからの応答が無いとする。
                DateTime timer_st = DateTime.Now;
                Int64 BytesReceivedTemp = 0;

                int doEventRetryDo = 0;

                // Same polling as AutoUpdate, except that cancellation comes from the worker or
                // ManualUpdateStopFlag and each pass reports progress.
                while (downloader.IsBusy == true) //Download中の場合待つ（ProgressBar表示はしない）
                {
                    //10回ファイルダウンロード状態を見に来たら、アプリケーションの処理を優先するためにメッセージを受け取る
                    if (doEventRetryDo++ >= DoEventsRetryCount) { TraceLib.Debug("DoEvents"); Application.DoEvents(); doEventRetryDo = 0; }

                    if (bw.CancellationPending || ManualUpdateStopFlag)
                    { //キャンセルをチェック
                        downloader.Cancel();
                        throw new OperationCanceledException();
                    }
                    #region ダウンロード状態表示（タイムアウトチェック）
                    if (BytesReceivedTemp == downloader.BytesReceived)
                    {
                        if ((DateTime.Now - timer_st).TotalMilliseconds >= SettingUtil.CurrentSetting.Update.TimeOut)
                        {
                            downloader.Cancel();
                            throw new DownloadException(DownloadStatus.TimeOut);
                        }
                    }
                    else
                    {
                        timer_st = DateTime.Now;
                        BytesReceivedTemp = downloader.BytesReceived;
                    }
                    if (downloader.TotalBytesToReceive >= UpdateInformationMaxSize)
                    {
                        downloader.Cancel();
                        throw new DownloadException(DownloadStatus.DataSizeOver);
                    }
                    TraceLib.Debug(string.Format("downloaded {0} of {1} bytes. {2} % complete...",
                        downloader.BytesReceived,
                        downloader.TotalBytesToReceive,
                        downloader.ProgressPercentage));
                    // Maps 0–100 percent to 300–1300; for example, 45 percent reports 750.
                    bw.ReportProgress(300 + (downloader.ProgressPercentage * DoEventsRetryCount));
                    #endregion

                    System.Threading.Thread.Sleep(DownloadCheckInterval);
                }
                // Repeated for the same reason as in AutoUpdate: completion can end the loop
                // before the in-loop check runs.
                if (downloader.TotalBytesToReceive >= UpdateInformationMaxSize)
                {
                    throw new DownloadException(DownloadStatus.DataSizeOver);
                }

                bw.ReportProgress(1300);
                // Analysis runs before the padding wait, so a parse error is shown without waiting
                // out the minimum display time.
                UpdateInformation? info = this.ResultCheck(downloader); //throw DownloadException

                if (bw.CancellationPending || ManualUpdateStopFlag)
                { //キャンセルをチェック
                    throw new OperationCanceledException();
                }
                //版数判定してResult Formに渡す
                VersionStatus versionStatus = UpdateController.VersionJudgement(info.ApplicationVersion);
                #endregion

                //10秒プログレスバー消さない
                TimeSpan span = DateTime.Now - stTime;
                // Pads only when at least one second would remain. After 4000 ms, each of five
                // sleeps lasts (10000 − 4000) / 5 = 1200 ms and progress steps from 1320 to 1400.
                // From 9000 ms on, it just waits two 500 ms intervals around 1400.
                if ((span.TotalMilliseconds + 1000) < DownloadProgressMinTime)
                {
                    int sleeptime = (int)((DownloadProgressMinTime - span.TotalMilliseconds) / 5);
                    for (int i = 1; i < 6; i++)
                    {
                        System.Threading.Thread.Sleep(sleeptime);
                        bw.ReportProgress(1300 + 20 * i);
                        if (bw.CancellationPending || ManualUpdateStopFlag)
                        { //キャンセルをチェック
                            throw new OperationCanceledException();
                        }

                    }
                }
                else
                { //終了前濃淡チックop
                    System.Threading.Thread.Sleep(DownloadCheckInterval);
                    bw.ReportProgress(1400);
                    System.Threading.Thread.Sleep(DownloadCheckInterval);
                }
                // The bar is filled before any final dialog, so the result appears over a
                // completed progress display.
                bw.ReportProgress(DownloadProgressMax);

                if (bw.CancellationPending || ManualUpdateStopFlag)
                { //キャンセルをチェック
                    throw new OperationCanceledException();
                }
                if (versionStatus == VersionStatus.New) //新バージョンがある場合
                {
                    // Invoke runs the dialog on the progress form's thread and blocks this worker
                    // until the dialog closes.
                    if (param.Owner != null) ((Form)param.Owner).Invoke(new MethodInvoker(delegate
                    {
                        string Message = MultilingualResource.MultilingualResource.ManualUpdate_Found + Environment.NewLine + MultilingualResource.MultilingualResource.ManualUpdate_Open;//本体と同じウインドウに列挙する
                        if (MessageBox.Show(param.Owner, Message, MultilingualResource.MultilingualResource.ApplicationName, MessageBoxButtons.YesNo)
                                                            == DialogResult.Yes)
                        {
                            TraceLib.Trace("Manual update complete and open url.");
                            OpenURI(info.DownloadURI);
                        }
                        else
                        {
                            TraceLib.Trace("Manual update complete and not open url.");
                        }
                    }));
                }
                else
                {
                    if (param.Owner != null) ((Form)param.Owner).Invoke(new MethodInvoker(delegate
                    {
                        MessageBox.Show(param.Owner,
MultilingualResource.MultilingualResource.ManualUpdate_NotFound,
                        MultilingualResource.MultilingualResource.ApplicationName, MessageBoxButtons.OK);
                    }));
                }
            }
            catch (DownloadException dwe)
            {
                TraceLib.Error(dwe);
                // Shows the error with its status code on the progress form. A cancellation,
                // handled next, ends without any message.
                this.ManualUpdateErrorMessage(dwe, e!);
            }
            catch (OperationCanceledException oce)
            {
                TraceLib.Error(oce);
                try
                {
                    // Cancel is repeated here for paths that threw before calling it. Errors are
                    // ignored because the worker is ending anyway.
                    downloader!.Cancel();
                }
                catch
                {
                    //NOP
                }
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                this.ManualUpdateErrorMessage(ex, e!);
            }
            finally
            {
                if (downloader != null)
                {
                    downloader!.Dispose();
                }
                TraceLib.Debug("ProgressDlg_ManualUpdate end.");
            }
        }
        #endregion

        #region ダウンロードした情報のチェック
        private UpdateInformation ResultCheck(Downloader? d)
        {
            // Order matters: an error wins over cancellation, and only a download with neither is
            // parsed.
            if (d!.Error != null)
            {
                // An error with an inner exception maps to Download1. A protocol error with an
                // HTTP response maps to DownloadWebException carrying that response. Any other
                // error maps to Download2.
                if (d.Error.InnerException != null) //ダウンロード自体に失敗
                {
                    TraceLib.Error("InnerException null");
                    TraceLib.Error(d.Error);
                    throw new DownloadException(DownloadStatus.Download1);
                }
                else
                {
                    TraceLib.Error("InnerException not null");
                    TraceLib.Error(d.Error);

                    if (d.Error is WebException) //プロトコル情報を付加
                    {
                        WebException we = (WebException)d.Error;
                        if (we.Status == WebExceptionStatus.ProtocolError)
                        {
                            HttpWebResponse webResponse = (HttpWebResponse)we.Response;
                            TraceLib.Error("Protocol error:" + webResponse.StatusCode + "/" + webResponse.StatusDescription);
                            throw new DownloadException(DownloadStatus.DownloadWebException, (HttpWebResponse)we.Response); //Response is HttpWebResponse? It cause null if Status is not ProtocolError.
                        }
                    }
                    throw new DownloadException(DownloadStatus.Download2);
                }
            }
            else if (d.Cancelled == true)
            {
                TraceLib.Error("Cancelled");
                throw new DownloadException(DownloadStatus.Cancel);

            }
            else
            {
                TraceLib.Trace("Download Success");
                //ダウンロードした情報からのチェック
                return this.UpdateInformationCheck(d); //Throw XmlDeserializeException UpdateInformationCheckException
            }
        }

        private UpdateInformation UpdateInformationCheck(Downloader d)
        {
            UpdateInformation? info = null;
            //解析方法は、Deserialize.cs
            try
            {
                // Parsing and validation happen in UpdateInformationXMLUtilirty. Its
                // UpdateInformationXMLException becomes DataAnalysis with the step-and-reason
                // ErrorCode (for example 0x0102) as detail; anything else becomes
                // DataAnalysisUnknown.
                info = UpdateInformationXMLUtilirty.GetFromString(d.DownloadData); //throw
            }
            catch (UpdateInformationXMLException uixe)
            {
                TraceLib.Error(uixe);
                throw new DownloadException(DownloadStatus.DataAnalysis, uixe.ErrorCode);
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.DataAnalysisUnknown);
            }

            return info;
        }
        #endregion

        #region 新バージョンがあるURIをデフォルトブラウザで開く
        /// <summary>
        /// Menu->Help->Updateから呼ばれて、デフォルトブラウザでURIを開く
        /// </summary>
        /// <param name="uri"></param>
        internal void OpenURI(string uri)
        {
            try
            {
                Uri? parsed;
                // Anything other than an absolute http or https URI, such as a relative path or a
                // file URI, is logged and never started.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out parsed)
                    || (parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeHttp))
                {
                    TraceLib.Error("Invalid download uri.");
                    return;
                }
                // Process.Start receives the normalised absolute form of the parsed URI rather
                // than the raw string.
                Process.Start(parsed.AbsoluteUri);
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
            }
        }
        #endregion

        #region 自動チェックの結果を表示する
        /// <summary>
        /// 新バージョンがある場合、自動チェックの結果画面をModelessで表示する
        /// </summary>
        /// <param name="info"></param>
        private void AutoUpdateCheckResultFormShow(UpdateInformation info)
        {
            lock (this.AutoUpdateEnableLock)
            {
                // Checked under the same lock that ForceClose takes, so once a manual check has
                // paused automatic checks, no new result form can appear.
                if (this.IsAutoUpdateEnable())
                {
                    // Kept in AUCRForm so that IsAutoUpdateEnable can see whether it is visible
                    // and ForceClose can close it.
                    this.AUCRForm = new AutoUpdateCheckResultForm();
                    this.AUCRForm!.StartPosition = FormStartPosition.CenterScreen;
                    this.AUCRForm.ShowModeless(this.OwnerForAuto, info.DownloadURI);
                }
            }
        }
        #endregion

        #region 終了時にAutoUpdateCheckResultFormを強制的に閉じる

        private void AutoUpdateCheckResultFormForceClose()
        {
            // Used when a manual check begins: it pauses automatic checks, cancels any automatic
            // download and closes an open result form. All of this happens under the lock, and
            // each failure is only logged.
            lock (this.AutoUpdateEnableLock)
            {
                // Cleared first so that a running AutoUpdate stops at its next flag check rather
                // than showing a result.
                this._AutoUpdateEnable = false;
                try
                {
                    if (this.DownloaderObj != null)
                    {
                        this.DownloaderObj.Cancel();
                    }

                }
                catch (Exception ex)
                {
                    TraceLib.Error(ex);
                }
                try
                {
                    if (this.AUCRForm != null)
                    {
                        this.AUCRForm.Close();
                    }

                }
                catch (Exception ex)
                {
                    TraceLib.Error(ex);
                }
            }
        }

        /// <summary>
        /// Called after the manual dialog closes. Unlike IsAutoUpdateEnable, it does not look at
        /// the result form.
        /// </summary>
        private void AutoUpdateEnable()
        {
            lock (this.AutoUpdateEnableLock)
            {
                this._AutoUpdateEnable = true;
            }
        }

        private bool IsAutoUpdateEnable()
        {
            bool ret = false;
            lock (this.AutoUpdateEnableLock)
            {
                if (this._AutoUpdateEnable == true)
                {
                    // A visible result form counts as paused, so automatic checks stop while a
                    // result form is still open.
                    if ((this.AUCRForm == null) || (this.AUCRForm.Visible == false))
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }
        #endregion
        #region 版数の大きさをチェック(UpdateInformation.xml version)
        //自身のVersionは、Assembleyから持ってくる
        private static VersionStatus VersionJudgement(int[] target)
        {
            VersionStatus ret = VersionStatus.Old;
            Assembly asm = Assembly.GetExecutingAssembly();
            int[] version = { asm.GetName().Version.Major,
                asm.GetName().Version.Minor,
                asm.GetName().Version.Build,
                asm.GetName().Version.Revision };
            // target must hold at least three parts, because target[0] to target[2] are read here
            // and below.
            TraceLib.Trace("Loacl:" + version[0] + "." + version[1] + "." + version[2] + "/Target:" + target[0] + "." + target[1] + "." + target[2]);
            // Major and minor are compared as one 64-bit key with major in the upper 32 bits, then
            // build alone. For example, local 1.2.5 against published 1.3.0 gives New, because
            // (1<<32)+2 is less than (1<<32)+3.
            Int64 localMajorMinor = ((Int64)version[0] << 32) + (Int64)version[1];
            Int64 localBuildRevition = (Int64)version[2];

            Int64 updateMajorMinor = ((Int64)target[0] << 32) + (Int64)target[1];
            Int64 updateBuildRevition = (Int64)target[2];

            if (localMajorMinor < updateMajorMinor)
            {
                ret = VersionStatus.New;
            }
            else if (localMajorMinor > updateMajorMinor)
            {
                ret = VersionStatus.Old;
            }
            else if (localBuildRevition < updateBuildRevition)
            {
                ret = VersionStatus.New;
            }
            else if (localBuildRevition > updateBuildRevition)
            {
                ret = VersionStatus.Old;
            }
            else
            {
                // Same when major, minor and build all match.
                ret = VersionStatus.Same;
            }
            return ret;
        }

        /// <summary>
        /// Vs本体とDLLのリンク用
        /// </summary>
        public enum VersionStatus
        {
            Old,
            Same,
            New
        };
        #endregion
        #region BackGroundWorker にてManual Update中に例外が発生した際の戻り値をBackGroundWorkerに渡す
        /// <summary>
        /// 手動チェックダイアログに通知
        /// </summary>
        private void ManualUpdateErrorMessage(Exception ex, DoWorkEventArgs e)
        {
            {
                // The message box is shown via Invoke on the progress form's thread and adds the
                // UpdateStatus code string beneath the two fixed lines. A failure there is only
                // logged.
                if (((ManualUpdateParam)e.Argument).Owner != null) ((Form)((ManualUpdateParam)e.Argument).Owner).Invoke(new MethodInvoker(delegate
                {
                    try
                    {
                        string mainmessage = MultilingualResource.MultilingualResource.ErrMsgForManualUpdateCheck1;
                        string nextmessage = MultilingualResource.MultilingualResource.ErrMsgForManualUpdateCheck2;
                        string subMessage = this.GetUpdateStatus(ex).ToString();
                        TraceLib.Trace(subMessage);
                        string message = mainmessage + Environment.NewLine + nextmessage + Environment.NewLine + subMessage;
                        MessageBox.Show(((ManualUpdateParam)e.Argument).Owner, message,
                                MultilingualResource.MultilingualResource.ApplicationName,
                                MessageBoxButtons.OK);

                    }
                    catch (Exception ex2)
                    {
                        TraceLib.Error(ex2);
                    }
                }));
            }
        }
        private UpdateStatus GetUpdateStatus(Exception e)
        {
            UpdateStatus info = new UpdateStatus();
            // Status comes from the DownloadException. The detail is the HTTP status code (for
            // example 404) for the two web-exception statuses, the parse ErrorCode for
            // DataAnalysis, and 0 otherwise.
            if (e is DownloadException)
            {
                DownloadException dwe = (DownloadException)e;
                info.Status = dwe.Status;
                if (dwe.Status == DownloadStatus.PreDownloadWebException
                    || dwe.Status == DownloadStatus.DownloadWebException)
                {
                    info.StatusDetail = (ushort)dwe.Response.StatusCode;
                }
                else if (dwe.Status == DownloadStatus.DataAnalysis)
                {
                    info.StatusDetail = dwe.ErrorCode;
                }
            }
            else
            {
                // Any other exception type gives Unknown with detail 0.
                info.Status = DownloadStatus.Unknown; //不明なエラー発生
            }

            return info;
        }
        /// <summary>
        /// BackGroundWorkerに渡すデータ
        /// </summary>
        private struct ManualUpdateParam
        {
            /// <summary>
            /// Typed as IWin32Window but cast to Form wherever Invoke is needed.
            /// </summary>
            public IWin32Window? Owner;
        }

        #endregion
        #region Local
        /// <summary>
        /// AutoUpdateが勝手に閉じられた場合に、通知するための擬似的なExceptionクラス
        /// </summary>
        [Serializable]
        private class AutoUpdateDisableException : System.Exception
        {

            /// <summary>
            /// シリアライズを考慮しない単純なExceptionのコンストラクタ(コンストラクタの継承のお作法に合わせる)
            /// </summary>
            public AutoUpdateDisableException() { }
        }
        #endregion
    }
    #endregion
}
