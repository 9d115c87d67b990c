using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Hidden main form: it starts the background monitor, owns the task-tray icon and receives
    /// the device-change broadcasts.
    /// </summary>
    public class HideForm : Form
    {
        #region Constants

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }

        #endregion

        /// <summary>
        /// Hide form constructor.
        /// </summary>
        public HideForm()
        {
            InitializeComponent();
        }

        #region Public method

        /// <summary>
        /// Update Task-try icon.
        /// </summary>
        /// <param name="resource">Resource of the drive shown, or of NotInserted.</param>
        /// <param name="drive">Drive letter, '\0' when no drive is shown.</param>
        public void UpdateTaskTrayIcon(MediaInformationResource resource, char drive)
        {
            // Called from the background threads; the icon belongs to the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<MediaInformationResource, char>(UpdateTaskTrayIcon), resource, drive);
                return;
            }

            try
            {
                TaskTrayIcon.Icon = resource.StatusIcon;
                TaskTrayIcon.Text = MultilingualResource.MultilingualResource.ApplicationName + Environment.NewLine
                    + (drive == '\0' ? resource.StatusMessage : drive + ": " + resource.ModelName);
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.HideForm_UpdateTaskTrayIconCore_Exception);
                TraceLib.Error(e);
            }
        }

        #endregion

        #region Event handler

        private void HideForm_Load(object sender, EventArgs e)
        {
            try
            {
                HideFormController.Instance.SetHideFormInstance(this);

                // A file that cannot be loaded is created again once.
                if (!SettingUtil.StartupCheck() && !SettingUtil.StartupCheck(true))
                {
                    MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                    Application.Exit();
                    return;
                }

                BackgroundThreadController.Instance.Start();

                // Under Mono, Application.Exit closes the forms without FormClosed; what that handler
                // releases, the monitor and the tray icon, is released at the exit as well.
                Application.ApplicationExit += (exitSender, exitEvent) => HideForm_FormClosed(this, null);
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_Load_Exception);
                TraceLib.Error(exp);
                MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                Application.Exit();
            }
        }

        private void HideForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void HideForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                BackgroundThreadController.Instance.Stop();
                UpdateController.Instance.CleanUp();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_FormClosed_Exception);
                TraceLib.Error(exp);
            }

            try
            {
                TaskTrayIcon.Visible = false;
                TaskTrayIcon.Dispose();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_DisposeTaskTrayIcon_Exception);
                TraceLib.Error(exp);
            }
        }

        private void OpenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MediaInformationUtil.Instance.ShowMainForm();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_OpenToolStripMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Application.Exit();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_ExitToolStripMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        private void TaskTrayIcon_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                MediaInformationUtil.Instance.ShowMainForm();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.HideForm_TaskTrayIcon_DoubleClick_Exception);
                TraceLib.Error(exp);
            }
        }

        #endregion

        #region WndProc

        /// <summary>
        /// Turns volume arrivals and removals into drive events for the background monitor, one
        /// per drive letter of the unit mask.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE && m.LParam != IntPtr.Zero
                && ((int)m.WParam == DBT_DEVICEARRIVAL || (int)m.WParam == DBT_DEVICEREMOVECOMPLETE))
            {
                DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
                if (volume.dbcv_devicetype == DBT_DEVTYP_VOLUME)
                {
                    bool insert = (int)m.WParam == DBT_DEVICEARRIVAL;
                    for (int i = 0; i < 26; i++)
                    {
                        if ((volume.dbcv_unitmask & (1 << i)) != 0)
                        {
                            string drive = (char)('A' + i) + ":";
                            TraceLib.Trace((insert ? TraceStringApplication.WndProc_WM_DEVICECHANGE_DBT_DEVICEARRIVAL : TraceStringApplication.WndProc_WM_DEVICECHANGE_DBT_DEVICEREMOVECOMPLETE) + drive);
                            BackgroundThreadController.Instance.SendMessage(new MessageData(drive, insert));
                        }
                    }
                }
            }
            base.WndProc(ref m);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private NotifyIcon TaskTrayIcon;
        private ContextMenuStrip TaskTrayMenu;
        private ToolStripMenuItem OpenToolStripMenuItem;
        private ToolStripMenuItem ExitToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TaskTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.TaskTrayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.OpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TaskTrayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // TaskTrayIcon
            // 
            this.TaskTrayIcon.ContextMenuStrip = this.TaskTrayMenu;
            this.TaskTrayIcon.Icon = Properties.Resources.ico_no_connection_32x32;
            this.TaskTrayIcon.Text = MultilingualResource.MultilingualResource.ApplicationName;
            this.TaskTrayIcon.Visible = true;
            this.TaskTrayIcon.DoubleClick += new System.EventHandler(this.TaskTrayIcon_DoubleClick);
            // 
            // TaskTrayMenu
            // 
            this.TaskTrayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpenToolStripMenuItem,
            this.ExitToolStripMenuItem});
            this.TaskTrayMenu.Name = "TaskTrayMenu";
            // 
            // OpenToolStripMenuItem
            // 
            this.OpenToolStripMenuItem.Name = "OpenToolStripMenuItem";
            this.OpenToolStripMenuItem.Text = MultilingualResource.MultilingualResource.TaskTray_Open;
            this.OpenToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItem_Click);
            // 
            // ExitToolStripMenuItem
            // 
            this.ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            this.ExitToolStripMenuItem.Text = MultilingualResource.MultilingualResource.Menu_Exit;
            this.ExitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItem_Click);
            // 
            // HideForm
            // 
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HideForm";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "HideForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HideForm_FormClosed);
            this.Load += new System.EventHandler(this.HideForm_Load);
            this.Shown += new System.EventHandler(this.HideForm_Shown);
            this.TaskTrayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
