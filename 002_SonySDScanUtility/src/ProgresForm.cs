using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Progress dialog that runs a work on a BackgroundWorker; shown with ShowDialog it starts the
    /// work when shown and closes when the work ends.
    /// </summary>
    public class ProgresForm : Form
    {
        /// <summary>
        /// Called when the work ends, with the worker, its result and the argument.
        /// </summary>
        private Action<object, RunWorkerCompletedEventArgs, object> Completed;

        /// <summary>
        /// Argument of the work.
        /// </summary>
        private object Argument;

        /// <summary>
        /// Progres form constructor.
        /// </summary>
        public ProgresForm()
        {
            InitializeComponent();
            this.Text = MultilingualResource.MultilingualResource.ApplicationName;
        }

        /// <summary>
        /// Set when a hidden run was shown by Reshow.
        /// </summary>
        public bool RequestShow
        {
            get;
            private set;
        }

        #region Public method

        /// <summary>
        /// Sets up the work.
        /// </summary>
        public void Setup(DoWorkEventHandler doWork, Action<object, RunWorkerCompletedEventArgs, object> completed, object argument, string message, int minimum, int maximum)
        {
            ProgressWorker.DoWork += doWork;
            this.Completed = completed;
            this.Argument = argument;
            MessageLabel.Text = message;
            ProgressBar.Minimum = minimum;
            ProgressBar.Maximum = maximum;
            ProgressBar.Value = minimum;
        }

        /// <summary>
        /// Runs the work without showing the form, on the owner's UI thread.
        /// </summary>
        public void StartWithHidden(IWin32Window owner)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(new Action<IWin32Window>(StartWithHidden), owner);
                return;
            }
            ProgressWorker.RunWorkerAsync(this.Argument);
        }

        /// <summary>
        /// Shows a hidden run until it ends.
        /// </summary>
        public void Reshow(IWin32Window owner)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(new Action<IWin32Window>(Reshow), owner);
                return;
            }
            if (ProgressWorker.IsBusy && !this.Visible)
            {
                this.RequestShow = true;
                this.StartPosition = FormStartPosition.CenterScreen;
                this.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Asks the work to stop.
        /// </summary>
        public void DoCancel()
        {
            try
            {
                ProgressWorker.CancelAsync();
            }
            catch (Exception e)
            {
                TraceLib.Error(TraceStringApplication.ProgresForm_DoCancel_Exception);
                TraceLib.Error(e);
            }
        }

        #endregion

        #region Event handler

        private void ProgresForm_Shown(object sender, EventArgs e)
        {
            if (!ProgressWorker.IsBusy)
            {
                ProgressWorker.RunWorkerAsync(this.Argument);
            }
        }

        private void ProgresForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The form closes when the work ends; closing it earlier cancels the work.
                if (ProgressWorker.IsBusy)
                {
                    e.Cancel = true;
                    DoCancel();
                }
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.ProgresForm_FormClosing_Exception);
                TraceLib.Error(exp);
            }
        }

        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            try
            {
                Cancel_Button.Enabled = false;
                DoCancel();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.ProgresForm_Cancel_Button_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        private void ProgressWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar.Value = Math.Max(ProgressBar.Minimum, Math.Min(ProgressBar.Maximum, e.ProgressPercentage));
            string message = e.UserState as string;
            if (message != null)
            {
                MessageLabel.Text = message;
            }
        }

        private void ProgressWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    TraceLib.Trace(TraceStringApplication.Progress_RunWorkerCompleted_Cancel);
                }
                else if (e.Error != null)
                {
                    TraceLib.Error(TraceStringApplication.Progress_RunWorkerCompleted_Error);
                    TraceLib.Error(e.Error);
                }
                else
                {
                    TraceLib.Trace(TraceStringApplication.Progress_RunWorkerCompleted_Success);
                }

                if (this.Completed != null)
                {
                    this.Completed(sender, e, this.Argument);
                }
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.ProgresForm_ProgressWorker_RunWorkerCompleted_Exception);
                TraceLib.Error(exp);
            }
            finally
            {
                if (this.Visible)
                {
                    this.Close();
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private BackgroundWorker ProgressWorker;
        private Label MessageLabel;
        private ProgressBar ProgressBar;
        private Button Cancel_Button;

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
            this.ProgressWorker = new System.ComponentModel.BackgroundWorker();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ProgressWorker
            // 
            this.ProgressWorker.WorkerReportsProgress = true;
            this.ProgressWorker.WorkerSupportsCancellation = true;
            this.ProgressWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressWorker_ProgressChanged);
            this.ProgressWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProgressWorker_RunWorkerCompleted);
            // 
            // MessageLabel
            // 
            this.MessageLabel.Location = new System.Drawing.Point(12, 12);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(360, 20);
            this.MessageLabel.TabIndex = 0;
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new System.Drawing.Point(12, 38);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(360, 20);
            this.ProgressBar.TabIndex = 1;
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.Location = new System.Drawing.Point(297, 68);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(75, 23);
            this.Cancel_Button.TabIndex = 2;
            this.Cancel_Button.Text = "Cancel";
            this.Cancel_Button.Click += new System.EventHandler(this.Cancel_Button_Click);
            // 
            // ProgresForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 101);
            this.ControlBox = false;
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgresForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgresForm_FormClosing);
            this.Shown += new System.EventHandler(this.ProgresForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
