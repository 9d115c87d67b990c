using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Main form controller.
    /// </summary>
    internal class MainFormController
    {
        /// <summary>
        /// GetStatus returns None when no live form exists, Progress while the form reports a scan
        /// in progress, and Shown otherwise.
        /// </summary>
        public enum ShowStatus
        {
            /// <summary>
            /// none.
            /// </summary>
            None = 0,

            /// <summary>
            /// shown.
            /// </summary>
            Shown,

            /// <summary>
            /// under progress.
            /// </summary>
            Progress
        }
        
        /// <summary>
        /// Singleton variable.
        /// </summary>
        private static MainFormController _Instance = new MainFormController();

        /// <summary>
        /// Dispose object lock.
        /// </summary>
        private object MainFormLock = new object();

        /// <summary>
        /// Main form controller constructor.
        /// </summary>
        private MainFormController()
        {
        }

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static MainFormController Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Instance of main form.
        /// </summary>
        public MainForm MainFormInstance
        {
            get;
            private set;
        }

        /// <summary>
        /// Show main form.
        /// </summary>
        public void ShowMainForm()
        {
            try
            {
                // Calls from other threads are marshalled to the UI thread through the hidden form,
                // which must already be set, before the lock: one held while waiting on Invoke
                // would deadlock with the UI thread waiting for it here or in CloseMainForm.
                if (HideFormController.Instance.HideFormInstance.InvokeRequired)
                {
                    HideFormController.Instance.HideFormInstance.Invoke(new Action(ShowMainForm));
                    return;
                }

                // The lock only makes create-or-activate atomic between callers.
                lock (this.MainFormLock)
                {
                    if (MainFormInstance == null || MainFormInstance.IsDisposed)
                    {
                        ShowMainFormCore();

                        // Update form.
                        UpdateMediaInformation(MediaInformationUtil.Instance.DriveList);
                    }
                    else
                    {
                        // Activate.
                        MainFormInstance.Activate();
                        // Setting TopMost on and then off brings the window to the front without
                        // leaving it always on top; activating both before and after helps it take
                        // focus.
                        MainFormInstance.TopMost = true;
                        MainFormInstance.TopMost = false;
                        MainFormInstance.Activate();
                    }
                }
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.MainFormController_ShowMainForm);
                TraceLib.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Show main form core.
        /// </summary>
        private void ShowMainFormCore()
        {
            // Forms must be created on the UI thread that owns the hidden form, so calls from
            // other threads re-enter this method through Invoke.
            if (HideFormController.Instance.HideFormInstance.InvokeRequired)
            {
                HideFormController.Instance.HideFormInstance.Invoke(new Action(ShowMainFormCore));
                return;
            }

            // create main form.
            MainFormInstance = new MainForm();

            // Activate.
            MainFormInstance.Show(HideFormController.Instance.HideFormInstance);
            MainFormInstance.Activate();
            MainFormInstance.TopMost = true;
            MainFormInstance.TopMost = false;
            MainFormInstance.Activate();
        }

        /// <summary>
        /// Close main form.
        /// </summary>
        public void CloseMainForm()
        {
            // A form already closed by the user has nothing left to close or invoke on.
            if (MainFormInstance == null || MainFormInstance.IsDisposed)
            {
                return;
            }

            // In thread context, invoke.
            if (MainFormInstance.InvokeRequired)
            {
                // Closing is redone on the UI thread. The null check above runs before the lock,
                // so the lock and the dispose check are repeated.
                MainFormInstance.Invoke(new Action(CloseMainForm));
                return;
            }

            try
            {
                lock (this.MainFormLock)
                {
                    if (MainFormInstance != null && !MainFormInstance.IsDisposed)
                    {
                        MainFormInstance.Close();
                    }
                }
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.MainFormController_CloseMainForm);
                TraceLib.Error(e);
            }
        }

        /// <summary>
        /// Update Media information.
        /// </summary>
        /// <param name="resource">Controled resource data.</param>
        public void UpdateMediaInformation(Dictionary<char, MediaInformationResource> resource)
        {
            try
            {
                // Does nothing when no form exists or the form is disposed; exceptions from the
                // form are logged and then rethrown to the caller.
                if (MainFormInstance != null && !MainFormInstance.IsDisposed)
                {
                    MainFormInstance.UpdateMediaInformation(resource);
                }
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.MainFormController_UpdateMediaInformation);
                TraceLib.Error(e);
                throw e;
            }
        }


        /// <summary>
        /// Get status.
        /// </summary>
        /// <returns>Status.</returns>
        public ShowStatus GetStatus()
        {
            ShowStatus ret = ShowStatus.None;

            try
            {
                if (MainFormInstance != null && !MainFormInstance.IsDisposed)
                {
                    if (MainFormInstance.IsProgress)
                    {
                        ret = ShowStatus.Progress;
                    }
                    else
                    {
                        ret = ShowStatus.Shown;
                    }
                }
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.MainFormController_GetStatus);
                TraceLib.Error(e);
            }

            return ret;
        }
    }
}
