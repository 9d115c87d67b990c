using System;
using System.Reflection;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Version dialog: the program's name and version.
    /// </summary>
    public class AboutDlg : Form
    {
        /// <summary>
        /// About dialog constructor.
        /// </summary>
        public AboutDlg()
        {
            InitializeComponent();
            this.Text = MultilingualResource.MultilingualResource.Menu_AboutVersion;
            NameLabel.Text = MultilingualResource.MultilingualResource.ApplicationName;
            VersionLabel.Text = string.Format(MultilingualResource.MultilingualResource.About_Version, Assembly.GetExecutingAssembly().GetName().Version);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.AboutDlg_OKButtonClickError);
                TraceLib.Error(exp);
            }
        }

        #region Windows Form Designer generated code

        private Label NameLabel;
        private Label VersionLabel;
        private Button OKButton;

        private void InitializeComponent()
        {
            this.NameLabel = new System.Windows.Forms.Label();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.Location = new System.Drawing.Point(12, 12);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(260, 20);
            this.NameLabel.TabIndex = 0;
            // 
            // VersionLabel
            // 
            this.VersionLabel.Location = new System.Drawing.Point(12, 36);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(260, 20);
            this.VersionLabel.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(197, 66);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // AboutDlg
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(284, 101);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDlg";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
