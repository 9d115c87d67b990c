/*
 * Runs one background task that scans removable and fixed drives for media information at startup,
 * then loops over drive insert and remove messages that other threads post through SendMessage.
 * Start launches the task, and ProcessingOnThread does the startup scan before entering
 * ThreadRoutineCore. ThreadRoutineCore polls the service state once per second until it is
 * enabled, then waits on the message queue and routes each event to MediaInformationUtil, the tray
 * icon and the main form. Stop cancels the shared token, and the loop checks it at the top of each
 * pass. ServiceRunning is written by the task and can be read from other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

using Sony.SDScanUtility.MultilingualResource;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Background thread controller.
    /// </summary>
    internal class BackgroundThreadController
    {
        /// <summary>
        /// Singleton variable.
        /// </summary>
        private static BackgroundThreadController _Instance = new BackgroundThreadController();

        /// <summary>
        /// Token source for cancel.
        /// </summary>
        private CancellationTokenSource BackgroundTaskCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Backgournd information.
        /// </summary>
        private Task BackgroundTask;

        // Message check interval.
        private const int MessageCheckInterval = 1000;

        /// <summary>
        /// Message queue instance.
        /// </summary>
        private MessageQueue MessageQueueInstance = new MessageQueue();

        /// <summary>
        /// Private constructor.
        /// </summary>
        private BackgroundThreadController()
        {
            // Init service status.
            ServiceRunning = false;
        }

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static BackgroundThreadController Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Start thread task.
        /// </summary>
        public void Start()
        {
            // Only one task per process is allowed, so a second Start throws, even after Stop,
            // because BackgroundTask is never reset.
            if (BackgroundTask != null)
            {
                throw new Exception();
            }

            // Passing the token means a cancellation made before the task starts keeps its body
            // from running at all.
            BackgroundTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Monitoring mode setting.
                    ProcessingOnThread();
                }
                catch
                {
                    // Any exception that escapes the monitoring work ends up here, so one failure
                    // shows a message box and exits the whole application.
                    MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                    Application.Exit();
                }
            }, BackgroundTaskCancellationTokenSource.Token);
        }

        /// <summary>
        /// Stop task.
        /// </summary>
        public void Stop()
        {
            try
            {
                // After Cancel, the loop notices at its next top-of-loop check, which normally
                // comes within one wait of about 1000 ms plus the current event's work. Wait gives
                // up after 3000 ms without throwing if the loop is still busy.
                if (BackgroundTaskCancellationTokenSource != null)
                {
                    // Cancel!
                    BackgroundTaskCancellationTokenSource.Cancel();

                    // Await Monitoring task end.
                    BackgroundTask.Wait(3000);
                }
            }
            catch (Exception e)
            {
                // Exceptions from Cancel or Wait are only traced, so Stop itself never throws.
                TraceLib.Error(TraceStringApplication.BackgroundTask_StopException);
                TraceLib.Error(e);
            }
        }

        /// <summary>
        /// Whether the service is running.
        /// </summary>
        public bool ServiceRunning
        {
            // Starts false, is set from ServiceIF during startup and is re-polled each second by
            // the loop until it turns true.
            get;
            set;
        }

        #region Monitoring processing

        /// <summary>
        /// Task process.
        /// </summary>
        private void ProcessingOnThread()
        {
            // Start back ground process
            TraceLib.Trace(TraceStringApplication.BackgroundTask_TaskStart);

            // The steps run in order: read the service state, reset the tray icon to the
            // not-inserted resource (UpdateTaskTrayIcon with null), do the initial scan, then
            // block in the loop until cancelled.
            try
            {
                // Get service status.
                ServiceRunning = ServiceIF.Instance.IsServiceEnabled();

                // Init try icon.
                HideFormController.Instance.UpdateTaskTrayIcon(null);

                // Get Drive 
                List<DriveInfo> driveInfos = DriveInfo.GetDrives().Where(drive => drive.DriveType != DriveType.CDRom && drive.DriveType != DriveType.Network).ToList();

                // driveInfos System exclusion.
                driveInfos.RemoveAll(drive => Environment.SystemDirectory.StartsWith(drive.Name, true, System.Globalization.CultureInfo.CurrentCulture));

                // Optical, network and system drives are already removed here; for example, with a
                // system directory of C:\Windows\system32, the drive C:\ is dropped. The second
                // argument is true only while the service is not enabled.
                if (0 < driveInfos.Count)
                {
                    // Create Drive Name list.
                    driveInfos.ForEach(drive => TraceLib.Trace(string.Format("Name:{0} DriveType:{1}", drive.Name, drive.DriveType)));
                    IEnumerable<string> drives = driveInfos.Select(drive => drive.Name);

                    // Start Media information get
                    MediaInformationUtil.Instance.RunWithoutProgress(drives, !this.ServiceRunning);
                }
                else if (!this.ServiceRunning)
                {
                    // With no eligible drives, a scan with an empty list is still started, but
                    // only when the service is off.
                    MediaInformationUtil.Instance.RunWithoutProgress(new List<string>(0), !this.ServiceRunning);
                }

                // Thread routine.
                ThreadRoutineCore();
            }
            catch (Exception e)
            {
                // The error is traced and then rethrown so that the handler in Start can show the
                // message and exit.
                TraceLib.Error(TraceStringApplication.BackgroundTask_TaskException);
                TraceLib.Error(e);
                throw e;
            }

            // Background process end.
            TraceLib.Trace(TraceStringApplication.BackgroundTask_TaskEnd);
        }

        /// <summary>
        /// Task processing in infinite loop.
        /// </summary>
        private void ThreadRoutineCore()
        {
            // AlreadyUploaded makes the automatic update start at most once per run. OldData holds
            // the last event that was handled, for the duplicate filter.
            bool AlreadyUploaded = false;
            MessageData newData = null;
            MessageData OldData = null;

            // The only way out of this loop is a cancellation request, checked at the top of each
            // pass.
            while (true)
            {
                // Termination Check
                if (BackgroundTaskCancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                // is new drive event occurred?
                bool isNewDriveEvent = false;

                // While the service is disabled, no messages are dequeued; the loop only sleeps
                // 1000 ms and checks the service again.
                if (!this.ServiceRunning)
                {
                    // Interval time.
                    Thread.Sleep(MessageCheckInterval);
                    this.ServiceRunning = ServiceIF.Instance.IsServiceEnabled();
                }
                else
                {
                    // Start auto update at first monitoring mode startup.
                    if (SettingUtil.CurrentSetting.User.AutoUpdateCheck && AlreadyUploaded == false)
                    {
                        UpdateController.Instance.AutoUpdateStart(HideFormController.Instance.HideFormInstance);
                        AlreadyUploaded = true;
                    }
                    // Message is in queue,
                    if (MessageQueueInstance.Count > 0)
                    {
                        // When messages are already queued, the wait handle is polled without
                        // blocking, and the branch always goes on to dequeue.
                        isNewDriveEvent = MessageQueueInstance.WaitOne(0);
                        isNewDriveEvent = true;
                    }
                    else
                    {
                        // Message queue update waiting.
                        isNewDriveEvent = MessageQueueInstance.WaitOne(MessageCheckInterval);
                    }

                    // new drive event occurred.
                    if (isNewDriveEvent)
                    {
                        // Get drive information.
                        newData = MessageQueueInstance.Dequeue();
                        // An empty dequeue skips the pass and leaves OldData unchanged.
                        if (newData == null)
                        {
                            TraceLib.Trace(TraceStringApplication.BackgroundThread_No_Event);
                            continue;
                        }
                        TraceLib.Trace(string.Format(TraceStringApplication.BackgroundThread_MediaEvent, newData.Drive, newData.Insert, newData.CreationTime));

                        if (OldData != null)
                        {
                            // Events repeated within one second for the same drive and direction
                            // are dropped, but OldData still moves forward. For example, inserts
                            // on E: at 10.0 s, 10.8 s and 11.5 s are each within 1 s of the
                            // previous one, so only the first is handled.
                            if (((newData.CreationTime - OldData.CreationTime).TotalSeconds <= 1) && OldData.Drive == newData.Drive && OldData.Insert == newData.Insert)
                            {
                                OldData = new MessageData(newData);
                                continue;
                            }
                        }

                        // An insert triggers a progress scan when the main form is shown, a silent
                        // scan of that drive when no form is open, and nothing when a scan with
                        // progress is already running.
                        if (newData.Insert)
                        {
                            if (MainFormController.Instance.GetStatus() == MainFormController.ShowStatus.Shown)
                            {
                                // The match ignores case and uses a prefix, so "E:" matches the
                                // drive name "E:\".
                                DriveInfo driveInfo = System.IO.DriveInfo.GetDrives().FirstOrDefault(drive => drive.Name.StartsWith(newData.Drive, true, System.Globalization.CultureInfo.CurrentCulture));
                                if (driveInfo != null && driveInfo.DriveType != DriveType.CDRom && driveInfo.DriveType != DriveType.Network)
                                {
                                    // Get media information under progress.
                                    MediaInformationUtil.Instance.RunWithProgress(newData.Drive, MainFormController.Instance.MainFormInstance);
                                }
                            }
                            else if (MainFormController.Instance.GetStatus() != MainFormController.ShowStatus.Progress)
                            {
                                // Get media information.
                                MediaInformationUtil.Instance.RunWithoutProgress(new List<string> { newData.Drive }, false);
                            }
                        }
                        else
                        {
                            // Get controled resource data.
                            Dictionary<char, MediaInformationResource> driveList = MediaInformationUtil.Instance.DriveList;

                            // DriveList is keyed by the first character of the drive string;
                            // removals for drives it does not track are ignored.
                            if (driveList.ContainsKey(newData.Drive[0]))
                            {
                                // Clear list.
                                MediaInformationUtil.Instance.Data = null;

                                driveList.Remove(newData.Drive[0]);

                                // Update tast-tray UI.
                                HideFormController.Instance.UpdateTaskTrayIcon(driveList);

                                // When this event occurred, Media information is shown.
                                // Update it.
                                MainFormController.Instance.UpdateMediaInformation(driveList);

                                // If none media is displayed, close screen.
                                if (driveList.Count == 0)
                                {
                                    // Removing the last tracked drive cancels any running scan and
                                    // closes the main form.
                                    MediaInformationUtil.Instance.DoCancel();
                                    MainFormController.Instance.CloseMainForm();
                                }
                            }
                        }

                        // The event is recorded as the latest one for the next duplicate check,
                        // including inserts that started no scan.
                        OldData = new MessageData(newData);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Send message data to queue.
        /// </summary>
        /// <param name="data">Message data.</param>
        public void SendMessage(MessageData data)
        {
            // Other threads call this to post events; only the loop above consumes them, and only
            // while the service is enabled.
            MessageQueueInstance.Enqueue(data);
        }
    }
}
