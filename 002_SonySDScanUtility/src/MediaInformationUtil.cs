/*
 * Checks the wear state of memory cards in one or more drives through a background service, and
 * turns each result into a status message, image and icon for the UI. A singleton keeps two
 * things: the last raw result in Data, and the results per drive in DriveList, keyed by drive
 * letter. RunWithProgress and RunWithoutProgress give DriveCheck_DoWork to a progress form. That
 * worker may first wait for the service, then runs DriveCheck for each drive: an inquiry, then a
 * media or NVMe information request, then a life-span judgement that stores or removes the drive's
 * entry. Cancellation is polled between steps and is raised as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sony.SDScanUtility.Properties;
using MainResource = Sony.SDScanUtility.MultilingualResource.MultilingualResource;

namespace Sony.SDScanUtility
{
    /// <summary>
    ///     メインのInstance
    /// </summary>
    internal sealed class MediaInformationUtil
    {
        #region [定数]
        //-----------------------------
        //Service起動チェック :
        //  チェックを行うStep数
        //-----------------------------
        private const int StepMaxForServiceCheck = 13;                  //Service起動チェックに割いているStep数
        //-----------------------------
        //Service起動する場合の
        //  1ドライブ毎 :
        //      チェックを行うStep数
        //-----------------------------
        private const int StepMaxForDriveCheck = 12;                    //1ドライブのチェック実施に割いているStep数
        /// <summary>
        /// 5000 ms per wait. ServiceCheck waits 12 times, so the service check gives up after about
        /// one minute.
        /// </summary>
        private const int ServiceStartupCheckInterval = 5 * 1000;       //Service確認のSleep間隔（ミリ秒）
        /// <summary>
        /// Upper bound on attempts for each of the two request loops in DriveCheck. One drive makes
        /// at most 10 inquiry attempts and 10 information attempts, plus any NVMe fallback
        /// requests.
        /// </summary>
        private const int MaxRetry = 10;                                //コマンドのリトライ回数
        #endregion [定数]

        #region [Field, Immutable]
        //変数
        private static MediaInformationUtil _Instance = new MediaInformationUtil();         //singleton pattern　：　初期化子

        //自画面
        private ProgresForm HiddenForm;
        #endregion [Field, Immutable]


        #region [Constructor]
        /// <summary>
        ///     コンストラクタ
        /// </summary>
        private MediaInformationUtil()
        {
            // The constructor is private, so the static _Instance is the only object. The drive
            // list starts empty and no check is marked as running.
            this.BackgroundRunning = false;
            this.DriveList = new Dictionary<char, MediaInformationResource>();
        }
        #endregion [Constructor]


        #region [Instance Property]
        /// <summary>
        ///     singleton patternのインスタンス
        /// </summary>
        public static MediaInformationUtil Instance
        {
            get { return MediaInformationUtil._Instance; }
        }
        #endregion [Instance Property]


        #region [Property, Variable]
        /// <summary>
        ///     メディア情報取得実行中フラグ
        /// </summary>
        public bool BackgroundRunning
        {
            // Set by RunWithoutProgress. Cleared by DriveCheck_Completed, or at once when there is
            // nothing to run. RunWithProgress never sets it, so DoCancel and ShowMainForm act only
            // on the hidden-form run.
            get;
            private set;
        }
        /// <summary>
        /// メディア情報
        /// </summary>
        public MediaInformationData Data
        {
            // Readable only inside the class. DriveCheck sets it to the last result read for the
            // drive being checked, and GetCurrentStatus, GetModelName and SetCancel read it.
            private get;
            set;
        }
        /// <summary>
        /// Status of the drive currently being checked. The same value is reused for every drive,
        /// and each inquiry attempt in DriveCheck overwrites it.
        /// </summary>
        private LifeSpanStatus CurrentStatus
        {
            get;
            set;
        }
        /// <summary>
        /// ドライブリスト
        /// </summary>
        public Dictionary<char, MediaInformationResource> DriveList
        {
            // Keyed by the first character of the drive name. A drive found empty is removed
            // rather than stored as NotInserted, so absent drives have no entry.
            get;
            private set;
        }
        #endregion [Property, Variable]


        #region [Method, Private, Cancel]
        /// <summary>
        /// キャンセル登録
        /// </summary>
        private void SetCancel()
        {
            // Flags the current data as cancelled so GetCurrentStatus returns Cancel. When nothing
            // has been read yet, a blank MediaInformationData is created only to carry the flag.
            if (null != this.Data)
            {
                this.Data.IsCancel = true;
            }
            else
            {
                this.Data = new MediaInformationData();
                this.Data.IsCancel = true;
            }
            return;
        }
        #endregion [Method, Private, Cancel]


        #region [Method, Public, GetMediaInformationResource, OriginalEvent]
        /// <summary>
        ///     メディア情報リソース取得
        /// </summary>
        /// <returns>メディア情報リソース</returns>
        public MediaInformationResource GetMediaInformationResource(LifeSpanStatus status)
        {
            // The model name comes from Data, not from status, so Data must already hold the drive
            // being reported. While Data is null the name is empty.
            var info = new MediaInformationResource(this.GetModelName()
                                                , this.GetStatusMessage(status)
                                                , this.GetStatusImage(status)
                                                , this.GetStatusIcon(status)
                                                , status);    //MediaInformationResource 

            return info;            
        }

        #region [Method, Private, Judgment life span]
        /// <summary>
        ///     Judgement of current status
        /// </summary>
        /// <param name="isNvme"></param>
        /// <returns></returns>
        private LifeSpanStatus GetCurrentStatus(bool isNvme)
        {
            // Precedence is cancel first, then a successful read with values, then absent media,
            // and Unknown otherwise. With no Data at all the result is NotInserted. For example,
            // Status Success with no values and IsExist true gives Unknown.
            LifeSpanStatus status = LifeSpanStatus.NotInserted;
            if (this.Data != null)
            {
                if (this.Data.IsCancel)
                {
                    status = LifeSpanStatus.Cancel;
                }
                else if (this.Data.Status == ErrorReason.Success && this.Data.Data.HasValue)
                {
                    status = isNvme ? this.JudgeLifeSpanNvme(this.Data.Data.Value) : this.JudgeLifeSpanSD(this.Data.Data.Value);
                }
                else if (!this.Data.IsExist)
                {
                    status = LifeSpanStatus.NotInserted;
                }
                else
                {
                    status = LifeSpanStatus.Unknown;
                }
            }
            return status;
        }

        /// <summary>
        ///     Judgement of life span for SD card
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private LifeSpanStatus JudgeLifeSpanSD(SFGSpecificValues values)
        {
            // Without signature data the values are not judged. The later checks run in order, so
            // a spare block rate of 100 or more gives Bad even when the life fields alone would
            // give Warning.
            if (string.IsNullOrEmpty(values.SignatureData))
            {
                return LifeSpanStatus.Unknown;
            }
            if (100U <= values.SpareBlockRate)
            {
                return LifeSpanStatus.Bad;
            }
            // For SD, reaching the limit counts: LifeInformation1 50 with LifeInformation2 50
            // gives Warning, and 49 with 50 gives Normal.
            if (values.LifeInformation1 >= values.LifeInformation2)
            {
                return LifeSpanStatus.Warning;
            }
            return LifeSpanStatus.Normal;
        }
        /// <summary>
        ///     Judgement of life span for NVMe M.2 card
        /// </summary>
        /// <returns></returns>
        private LifeSpanStatus JudgeLifeSpanNvme(SFGSpecificValues values)
        {
            const ushort MediaSig = 0x104D;

            // Values whose SubsystemVendorID differs from MediaSig are not judged and give
            // Unknown.
            if (MediaSig != values.SubsystemVendorID)
            {
                return LifeSpanStatus.Unknown;
            }
            // The life test comes first here, and equal values fall through, unlike the SD rule.
            // For example 5 and 3 give Warning, 1 and 0 give Bad because LifeInformation2 is 0,
            // and 3 and 5 go on to the spare rate check.
            if (values.LifeInformation2 < values.LifeInformation1)
            {
                if (0 == values.LifeInformation2)
                {
                    return LifeSpanStatus.Bad;
                }
                return LifeSpanStatus.Warning;
            }
            // Unlike the SD rule, a spare block rate of 100 or more gives only Warning here.
            if (100 <= values.SpareBlockRate)
            {
                return LifeSpanStatus.Warning;
            }
            return LifeSpanStatus.Normal;
        }
        #endregion [Method, Private]


        /// <summary>
        ///     Name of Sony Product
        /// </summary>
        /// <returns></returns>
        private string GetModelName()
        {
            // Uses the product name and LifeInformation2 of the last values read. If Data exists
            // but holds no values, the name is empty.
            if ((this.Data != null) && (this.Data.Data.HasValue))
            {
                return JudgmentProductName.GetProductNameForSFG(this.Data.Data.Value.ProductName, this.Data.Data.Value.LifeInformation2);
            }
            return string.Empty;
        }
        /// <summary>
        ///     status message
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetStatusMessage(LifeSpanStatus status)
        {
            // The table is rebuilt on every call. A status outside its six keys gets no entry, and
            // TryGetValue then sets message to null.
            Dictionary<LifeSpanStatus, string> messages = new Dictionary<LifeSpanStatus, string>()
            {
                {LifeSpanStatus.Normal,         MainResource.Main_StatusNomal},
                {LifeSpanStatus.Warning,        MainResource.Main_StatusWarning},
                {LifeSpanStatus.Bad,            MainResource.Main_StatusBad},
                {LifeSpanStatus.Unknown,        MainResource.Main_StatusUnknown},
                {LifeSpanStatus.NotInserted,    MainResource.Main_StatusNotInserted},
                {LifeSpanStatus.Cancel,         MainResource.Main_StatusCancel},
            };

            String message;
            messages.TryGetValue(status, out message);
            return message;
        }
        /// <summary>
        ///     status image
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private Image GetStatusImage(LifeSpanStatus status)
        {
            // Cancel shares the Unknown image. A status missing from the table returns null.
            Dictionary<LifeSpanStatus, Image> images = new Dictionary<LifeSpanStatus, Image>()
            {
                {LifeSpanStatus.Normal,         Resources.Image_Normal},
                {LifeSpanStatus.Warning,        Resources.Image_Warning},
                {LifeSpanStatus.Bad,            Resources.Image_Bad},
                {LifeSpanStatus.Unknown,        Resources.Image_Unknown},
                {LifeSpanStatus.NotInserted,    Resources.Image_NotInserted},
                {LifeSpanStatus.Cancel,         Resources.Image_Unknown},
            };

            Image image;
            images.TryGetValue(status, out image);
            return image;
        }

        /// <summary>
        ///     status icon creation
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public Icon GetStatusIcon(LifeSpanStatus status)
        {
            Icon icon = null;

            // Unlike the message and image tables, every status not listed here, NotInserted
            // included, falls to the no-connection icon.
            switch (status)
            {
                case LifeSpanStatus.Normal:
                    icon = Resources.ico_normal_32x32;
                    break;
                case LifeSpanStatus.Warning:
                    icon = Resources.ico_exhaustion_32x32;
                    break;
                case LifeSpanStatus.Bad:
                    icon = Resources.ico_over_capacity_32x32;
                    break;
                case LifeSpanStatus.Unknown:
                case LifeSpanStatus.Cancel:
                    icon = Resources.ico_unsupported_32x32;
                    break;
                default:
                    icon = Resources.ico_no_connection_32x32;
                    break;
            }

            return icon;
        }
        #endregion [Method, Public]


        #region [Method, Public]
        /// <summary>
        /// 画面付きで処理を開始する
        /// メインは既存の画面なので新たに作成しない
        /// </summary>
        public void RunWithProgress(string drive, IWin32Window owner)
        {
            //UI以外のスレッドからの呼び出しの場合
            if (((Form)owner).InvokeRequired)
            {
                ((Form)owner).Invoke(new Action<string, IWin32Window>(this.RunWithProgress), drive, owner);
                // Invoke waits until the call on the UI thread has shown and closed the modal
                // dialog. This thread then returns without doing the work a second time.
                return;
            }

            //Step数
            var driveCheckArg = new DriveCheckArgument(new List<string>() { drive }, false, false);   //drive settings
            // The argument holds only this one drive and has its service flag false. No service
            // wait runs, and the progress range is 0 to 12.
            int stepMax = StepMaxForDriveCheck;                     //Step数

            var progress = new ProgresForm()
            {
                StartPosition = FormStartPosition.CenterParent
            };

            // Null is passed where RunWithoutProgress passes DriveCheck_Completed, so this run
            // neither clears BackgroundRunning nor opens the main form itself. ShowDialog then
            // blocks the caller until the form closes.
            progress.Setup(this.DriveCheck_DoWork, null, driveCheckArg, MainResource.Main_Running, 0, stepMax);

            progress.ShowDialog(owner);
        }

        /// <summary>
        /// 画面表示無しでメディア情報取得動作を開始する
        /// </summary>
        public void RunWithoutProgress(IEnumerable<string> driveNames, bool checkService = false)
        {
            //running check
            this.BackgroundRunning = true;

            //make form
            this.HiddenForm = new ProgresForm();

            //Step数
            var driveCheckArg = new DriveCheckArgument(driveNames, true, checkService);
            string message = String.Empty;
            int stepMax = 0;
            // The range adds up per part. With the service check and two drives, stepMax is 13 + 2
            // × 12 = 37, and the message stays the service text because it is set first.
            if (checkService)
            {
                stepMax += StepMaxForServiceCheck;                  //Step数
                message = MainResource.StartingSDScanUtility;
            }
            if (0 < driveNames.Count<string>())
            {
                stepMax += StepMaxForDriveCheck * driveNames.Count<string>();                     //Step数
                message = String.IsNullOrEmpty(message) ? MainResource.Main_Running : message;
            }
            // With no service check and no drives, stepMax stays 0, no form or worker is started
            // and nothing is left running.
            if (0 < stepMax)
            {
                // Unlike RunWithProgress, a completion handler is passed and the form starts
                // hidden, owned by the controller's hidden form.
                this.HiddenForm.Setup(this.DriveCheck_DoWork, this.DriveCheck_Completed, driveCheckArg, message, 0, stepMax);

                //画面付き非同期起動
                this.HiddenForm.StartWithHidden(HideFormController.Instance.HideFormInstance);
            }
            else
            {
                this.BackgroundRunning = false;
            }
        }

        /// <summary>
        ///     進捗画面を再表示する
        /// </summary>
        public void ShowProgress()
        {
            // Needs an earlier RunWithoutProgress, the only place HiddenForm is assigned.
            this.HiddenForm.Reshow(HideFormController.Instance.HideFormInstance);
        }
        #endregion [Method, Public]


        #region [Method, Private, Event]
        #region [Event, BackgroundWorker, umbrella]
        /// <summary>
        /// Scan Driveチェック（非同期） : バックグランド
        /// サービス起動チェック :タイムアウトまで起動確認を続ける（本処理）
        /// ドライブ毎情報取得 : ドライブ全てに対して行う
        /// </summary>
        private void DriveCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Steps are absolute. The service check covers 0 to 13 and each drive adds 12, so
                // with the service and two drives the drives end at 25 and 37 and the final report
                // after the loop is 38.
                TraceLib.Debug(TraceStringApplication.DriveCheck_Start);

                //ストップウォッチ取得
                var watch = Stopwatch.StartNew();

                //引数取り出し
                DriveCheckArgument arg = (DriveCheckArgument)e.Argument;

                //Step数
                int step = 0;

                //Serviceチェック
                if (true == arg.Service)
                {
                    // A timeout or a cancel here throws ServiceStopException. That skips every
                    // drive check and ends in the ServiceStopException handler below.
                    this.ServiceCheck(sender, arg, 0);
                    step = MediaInformationUtil.StepMaxForServiceCheck;
                }

                //ドライブチェック : ドライブは複数指定可能
                foreach (string drive in arg.Drives)
                {
                    try
                    {
                        this.DriveCheck(sender, drive, step);
                        // Advanced only when the drive finished. After a cancel, the next drive
                        // starts from the cancelled drive's base step.
                        step += StepMaxForDriveCheck;
                    }
                    catch (ApplicationCanceledOnProgressException)
                    {
                        //例外捕獲
                        e.Cancel = true;
                        // A cancel is recorded only for this drive, as a Cancel entry shown in
                        // both views. The loop then goes on with the next drive instead of
                        // stopping.
                        this.SetCancel();
                        MediaInformationResource info = this.GetMediaInformationResource(LifeSpanStatus.Cancel);
                        this.DriveList[drive[0]] = info;
                        HideFormController.Instance.UpdateTaskTrayIcon(this.DriveList);
                        MainFormController.Instance.UpdateMediaInformation(this.DriveList);
                        TraceLib.Error(TraceStringApplication.MediaCheck_ErrorMessage3);
                    }
                }

                string driveCheckMessage = MainResource.Main_Running;
                step++;
                this.ReportProgress(sender, step, driveCheckMessage);
                
                //処理停止 : 表示への速度を調整するために経過時間による停止
                watch.Stop();
                // Pads the whole run to at least one second. For example, 300 ms of work sleeps
                // 700 ms, and a run longer than a second does not sleep.
                int sleep = 1000 - (int)watch.ElapsedMilliseconds;
                if (0 < sleep)
                {
                    System.Threading.Thread.Sleep(sleep);
                }
            }
            catch (ServiceStopException)
            {
                TraceLib.Error(TraceStringApplication.MediaCheck_ErrorMessage2);
                // The box is shown on the hidden form's thread. Invoke waits until it is closed,
                // and only then does Application.Exit run.
                HideFormController.Instance.HideFormInstance.Invoke((MethodInvoker)(() =>
                {
                    MessageBox.Show(
                        HideFormController.Instance.HideFormInstance,
                        MainResource.ErrMsgForServiceIsNotRunning,
                        MainResource.ApplicationName);
                }));
                Application.Exit();
            }
            catch (Exception exception)
            {
                TraceLib.Error(TraceStringApplication.MediaCheck_ErrorMessage1);
                TraceLib.Error(exception);
                // Logged and thrown again, so the worker ends with an error. DriveCheck_Completed
                // acts only when e.Error is null.
                throw exception;
            }
            finally
            {
                TraceLib.Debug(TraceStringApplication.DriveCheck_End);
            }
        }

        /// <summary>
        /// Serviceに対してチェック確認を行う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        /// <param name="step"></param>
        private void ServiceCheck(object sender, DriveCheckArgument arg, int step)
        {
            bool flag = false;
            //start up check
            string startingMessage = MainResource.StartingSDScanUtility;
            // The loop runs for i from 1 to 12. Each pass reports step i, waits 5 s, polls for
            // cancel, then asks the service. Success is seen after 5 s at the earliest, and the
            // timeout comes after 12 waits.
            for (int i = 1; i < MediaInformationUtil.StepMaxForServiceCheck; i++)
            {
                //Step message
                this.ReportProgress(sender, i, startingMessage);

                //Wait
                System.Threading.Thread.Sleep(ServiceStartupCheckInterval);
                this.IsCancelForService(sender);
                //Service check
                if (ServiceIF.Instance.IsServiceEnabled())
                {
                    flag = true;
                    break;
                }
            }
            // Step 13 is reported on both success and timeout, which completes the service share
            // before the drives start at 13.
            this.ReportProgress(sender, MediaInformationUtil.StepMaxForServiceCheck, startingMessage);
            if (!flag)
            {
                //例外投げるよ
                //timeout
                TraceLib.Error(TraceStringApplication.ServiceCheck_ErrorMessage1);
                throw new ServiceStopException();
            }
        }

        /// <summary>
        /// ドライブ毎のメディア情報チェック : Status が Normalのときのみ詳細確認
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="driveName"></param>
        /// <param name="step"></param>
        private void DriveCheck(object sender, string driveName, int step)
        {
            int currentStep = step;
            string format = MainResource.Main_Running;
            //Service起動チェック

            if (!ServiceIF.Instance.IsServiceEnabled())
            {
                // Checked again for every drive. If the service stops between drives, the whole
                // run ends through ServiceStopException rather than as a cancel.
                TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage1);
                throw new ServiceStopException();
            }

            //サービスよりドライブの状態情報を取得 : GetMediaInformation

            // Cleared first, so a drive whose information is not read shows no model name.
            this.Data = null;
            // Chooses between the NVMe and SD request and judgement in the second loop. It is set
            // only when the inquiry succeeds.
            bool flagNvme = false;                                                  //初期化
            // First loop, the inquiry. A cancel, a success with values (Normal), or absent media
            // (NotInserted) stops it. Any other result sets Unknown and retries, so after 10
            // undecided attempts the status stays Unknown and the detail read is skipped.
            for (int i = 0; i < MaxRetry; i++)                                      //挿入直後CreateFileでエラーが発生するためリトライ最大10回
            {
                // SCSI Inqiry コマンドを呼び出す
                MediaInformationData data = new MediaInformationData();
                if (ServiceIF.Instance.GetScsiInquiry(driveName, data, 10, this.IsCancelForDrive, sender) != ServiceIF.SendCmdStutus.OK)
                {
                    //ServiceIFクラスで既に例外を補足しているはず
                    TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage2);
                    // does not throw exception
                }
                else
                {
                    if (data.Status != ErrorReason.Success)
                    {
                        TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage3);
                        // does not throw exception
                    }
                    //リムーバブルメディアが存在しない、もしくは特殊な事情でWin32Api.CreateFileされない
                    if ((ErrorReason.ReadFile == data.Status) && (ServiceIF.ERROR_NOT_READY == data.Win32Error))
                    {
                        // A read failing with ERROR_NOT_READY is taken to mean no medium in the
                        // drive, so the drive counts as absent.
                        data.IsExist = false;
                    }

                    //USBStickがない場合
                    if (!Directory.Exists(driveName))
                    {
                        // A drive path that does not exist as a directory also counts as absent,
                        // whatever the service reported.
                        data.IsExist = false;
                    }
                }

                //取得よりステータス判定
                if (data.IsCancel)
                {
                    this.CurrentStatus = LifeSpanStatus.Cancel;
                    break;
                }
                else if ((ErrorReason.Success == data.Status) && (data.Data.HasValue))
                {
                    // The NVMe path is taken only when both the signature and the product name
                    // match these exact strings. The comparison is ordinal, so case must match.
                    flagNvme = string.Equals(data.Data.Value.SignatureData, "Sony", StringComparison.Ordinal)
                                  && (string.Equals(data.Data.Value.ProductName, "MRW-G1", StringComparison.Ordinal)
                                        || string.Equals(data.Data.Value.ProductName, "MRW-G2", StringComparison.Ordinal));
                    this.CurrentStatus = LifeSpanStatus.Normal;
                    break;
                }
                else if (!data.IsExist)
                {
                    this.CurrentStatus = LifeSpanStatus.NotInserted;
                    break;
                }

                this.CurrentStatus = LifeSpanStatus.Unknown;
            }

            // Step base+1 marks the inquiry as done. The cancel poll after it throws
            // ApplicationCanceledOnProgressException, which DriveCheck_DoWork catches for this
            // drive.
            currentStep++;
            this.ReportProgress(sender, currentStep, format);
            this.IsCancelForDrive(sender);

            //情報取得
            if (LifeSpanStatus.Normal == this.CurrentStatus)
            {
                // Second loop, run only after a Normal inquiry. It reads the detailed values and
                // judges them, and any result other than Unknown stops it. Each attempt reports
                // one more step, reaching base+11 at most before the closing base+12.
                for (int i = 0; i < MaxRetry; i++)                                  //挿入直後CreateFileでエラーが発生するためリトライ最大10回
                {
                    MediaInformationData data = new MediaInformationData();
                    var retvalMedia = flagNvme ? ServiceIF.Instance.GetNVMeInformation(driveName, data, 10, this.IsCancelForDrive, sender)
                                               : ServiceIF.Instance.GetMediaInformation(driveName, data, 10, this.IsCancelForDrive, sender);
                    if (retvalMedia != ServiceIF.SendCmdStutus.OK)
                    {
                        //ServiceIFクラスで既に例外を補足しているはず
                        TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage2);
                        // does not throw exception
                    }
                    else
                    {
                        if (data.Status != ErrorReason.Success)
                        {
                            if (flagNvme)
                            {
                                // When the NVMe request returned a non-success status, the same
                                // data object is reused for a plain media request.
                                if (ServiceIF.Instance.GetMediaInformation(driveName, data, 10, this.IsCancelForDrive, sender) != ServiceIF.SendCmdStutus.OK)
                                {
                                    //ServiceIFクラスで既に例外を補足しているはず
                                    TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage2);
                                    // does not throw exception
                                }
                            }
                            if (data.Status != ErrorReason.Success)
                            {
                                TraceLib.Error(TraceStringApplication.ServiceRequest_ErrorMessage3);
                                // does not throw exception
                            }
                            else
                            {
                                // The plain request worked, so these values are judged by the SD
                                // rules.
                                flagNvme = false;
                            }
                        }

                        //リムーバブルメディアが存在しない、もしくは特殊な事情でWin32Api.CreateFileされない
                        if ((ErrorReason.ReadFile == data.Status) && (ServiceIF.ERROR_NOT_READY == data.Win32Error))
                        {
                            data.IsExist = false;
                        }

                        //USBStickがない場合
                        if (!Directory.Exists(driveName))
                        {
                            data.IsExist = false;
                        }
                    }

                    currentStep++;
                    this.ReportProgress(sender, currentStep, format);
                    this.IsCancelForDrive(sender);

                    // Data is replaced on every attempt, so the model name and judgement use the
                    // last attempt's values.
                    this.Data = data;
                    this.CurrentStatus = this.GetCurrentStatus(flagNvme);

                    if (LifeSpanStatus.Unknown != this.CurrentStatus)
                    {
                        break;
                    }
                }
            }

            //ドライブリストに取得情報を格納

            if (LifeSpanStatus.NotInserted == this.CurrentStatus)
            {
                //挿入されていないドライブについてはNotInsertedの情報を格納せず、前回までの格納情報を削除
                this.DriveList.Remove(driveName[0]);
            }
            else
            {
                // Unknown, Cancel and every judged status are all stored. The model name comes
                // from Data, which stays null when the detail loop did not run.
                MediaInformationResource info = this.GetMediaInformationResource(this.CurrentStatus);
                this.DriveList[driveName[0]] = info;
            }
            
            //情報更新
            HideFormController.Instance.UpdateTaskTrayIcon(this.DriveList);
            // Both views are refreshed after every drive, not just once at the end.
            MainFormController.Instance.UpdateMediaInformation(this.DriveList);

            //Step message
            currentStep = step + StepMaxForDriveCheck;
            // The closing report jumps to base+12 however many attempts ran, so the next drive
            // starts on its own base step.
            this.ReportProgress(sender, currentStep, format);
            this.IsCancelForDrive(sender);
        }

        /// <summary>
        /// ProgressがReportされる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="step"></param>
        /// <param name="message"></param>
        private void ReportProgress(object sender, int step, string message)
        {
            //StepMaxで初期化されているので，増分を加えて呼ぶ
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Callers pass the absolute step within the range the form was set up with, not an
            // increment.
            worker.ReportProgress(step, message);
        }

        /// <summary>
        /// (トリガはService未起動)
        /// バックグランドの処理がキャンセルされていないかチェックし、
        /// キャンセルされていた場合は、ServiceStopExceptionを発生させる。
        /// </summary>
        /// <param name="sender"></param>
        private void IsCancelForService(object sender)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Polled only while waiting for the service. A cancel there becomes
            // ServiceStopException, so it ends like a timeout: a message box and Application.Exit.
            if (true == worker.CancellationPending)
            {
                TraceLib.Error(TraceStringApplication.ServiceCheck_Canceld);
                throw new ServiceStopException();
            }
            return;
        }

        /// <summary>
        /// (トリガはDriveCheck)
        /// バックグランドの処理がキャンセルされていないかチェックし、
        /// キャンセルされていた場合は、ApplicationCanceledOnProgressExceptionを発生させる。
        /// </summary>
        /// <param name="sender"></param>
        private void IsCancelForDrive(object sender)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Polled during drive checks. Its exception is caught per drive in DriveCheck_DoWork,
            // which records Cancel for that drive.
            if (true == worker.CancellationPending)
            {
                TraceLib.Error(TraceStringApplication.MediaCheck_Canceld);
                throw new ApplicationCanceledOnProgressException();
            }
            return;
        }

        /// <summary>
        /// The third parameter receives the DriveCheckArgument the run started with, as the cast
        /// below requires.
        /// </summary>
        private void DriveCheck_Completed(object sender, RunWorkerCompletedEventArgs e, object arg)
        {
            this.BackgroundRunning = false;             //バックグランド実行フラグクリア
            if (e.Error == null)
            {
                // True when any checked drive has a stored Normal or Warning entry. Removed drives
                // and Bad, Unknown or Cancel entries do not count. FirstOrDefault gives the same
                // key DriveCheck used.
                bool normalOrWarning = ((DriveCheckArgument)arg).Drives.Any(driveName =>
                {
                    MediaInformationResource resource;
                    return DriveList.TryGetValue(driveName.FirstOrDefault(), out resource)
                           && (resource.LifeStatus == LifeSpanStatus.Normal || resource.LifeStatus == LifeSpanStatus.Warning);
                });
                // アラートなどの場合、バルーン表示やメイン画面表示
                if (SettingUtil.CurrentSetting.User.Popup && normalOrWarning || HiddenForm.RequestShow)
                {
                    // && binds before ||, so the main form opens when popups are on and some drive
                    // is Normal or Warning, or whenever the hidden form has RequestShow set.
                    MainFormController.Instance.ShowMainForm();              //自画面表示
                }
            }
            return;
        }
        #endregion [Event, BackgroundWorker, umbrella]
        #endregion [Method, Private]


        #region [Method, Private, from Controller]
        public void DoCancel()
        {
            if (this.BackgroundRunning == true)
            {
                // Requests cancellation through the hidden form. The calling thread then blocks,
                // polling every 100 ms, until DriveCheck_Completed clears BackgroundRunning.
                this.HiddenForm.DoCancel();
                while (this.BackgroundRunning == true)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        public void ShowMainForm()
        {
            // While a hidden run is going, the progress form is shown again instead of the main
            // form.
            if (this.BackgroundRunning == true)
            {
                //running メインも自分の画面も同起動なので，
                this.HiddenForm.Reshow(HideFormController.Instance.HideFormInstance);         //自画面表示
            }
            else
            {
                MainFormController.Instance.ShowMainForm();
            }
            return;
        }
        #endregion [Method, Private, from Controller]
    }

    /// <summary>
    /// メッセージ表示管理クラス
    /// </summary>
    internal class MessageData
    {
        #region [Constructor]
        public MessageData(string drive, bool insert)
        {
            // Stamps the local creation time. The copy constructor below keeps the source's time
            // instead of taking a new one.
            this.CreationTime = DateTime.Now;
            this.Drive = drive;
            this.Insert = insert;
        }
        public MessageData(MessageData message)
        {
            this.CreationTime = message.CreationTime;
            this.Drive = message.Drive;
            this.Insert = message.Insert;
        }
        #endregion [Constructor]

        #region [Public, Property]
        public string Drive
        {
            get;
            private set;
        }
        public bool Insert
        {
            get;
            private set;
        }
        public DateTime CreationTime
        {
            get;
            private set;
        }
        #endregion [Public, Property]
    }
}
