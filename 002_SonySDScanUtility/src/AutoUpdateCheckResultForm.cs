using System;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Result of the automatic update check: a newer version and its download address.
    /// </summary>
    public class AutoUpdateCheckResultForm : Form
    {
        /// <summary>
        /// Download address.
        /// </summary>
        private string DownloadURI;

        /// <summary>
        /// Auto update check result form constructor.
        /// </summary>
        public AutoUpdateCheckResultForm()
        {
            InitializeComponent();
            this.Text = MultilingualResource.MultilingualResource.ApplicationName;
            MessageLabel.Text = MultilingualResource.MultilingualResource.ManualUpdate_Found + Environment.NewLine + MultilingualResource.MultilingualResource.ManualUpdate_Open;
        }

        /// <summary>
        /// Shows the form modeless on the owner's UI thread; it is called from a timer thread.
        /// </summary>
        public void ShowModeless(IWin32Window owner, string uri)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(new Action<IWin32Window, string>(ShowModeless), owner, uri);
                return;
            }
            this.DownloadURI = uri;
            URILabel.Text = uri;
            this.Show(owner);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateController.Instance.OpenURI(this.DownloadURI);
                TraceLib.Trace(TraceStringApplication.AutoUpdateCheckResultForm_OKButton_Click_1);
                this.Close();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.AutoUpdateCheckResultForm_OKButton_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        #region Windows Form Designer generated code

        private Label MessageLabel;
        private Label URILabel;
        private Button OKButton;

        private void InitializeComponent()
        {
            this.MessageLabel = new System.Windows.Forms.Label();
            this.URILabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.Location = new System.Drawing.Point(12, 12);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(360, 40);
            this.MessageLabel.TabIndex = 0;
            // 
            // URILabel
            // 
            this.URILabel.Location = new System.Drawing.Point(12, 56);
            this.URILabel.Name = "URILabel";
            this.URILabel.Size = new System.Drawing.Size(360, 20);
            this.URILabel.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(297, 86);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // AutoUpdateCheckResultForm
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(384, 121);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.URILabel);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoUpdateCheckResultForm";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
