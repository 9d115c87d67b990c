/*
 * Shows one drive's model name, status message, drive letter and life-span status icon in a fixed
 * 483x100 row, with a start button. InitializeComponent builds the layout first, Initialize then
 * sets back colors and images, and the second constructor fills in the drive's data. Clicking the
 * button passes the drive label text and the main form to a progress run.
 */
using Sony.SDScanUtility.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
	public class FoldingPanel : UserControl
	{
		private IContainer components;

		private Label ModelNameLabel;

		private Label Description;

		private Label DriveNameLabel;

		private PictureBox MediaPictureBox;

		private Label separator;

		private Button StartButton;

		private PictureBox StatusPictureBox;

		public FoldingPanel()
		{
			InitializeComponent();
			Initialize();
		}

		public FoldingPanel(char driveLetter, MediaInformationResource resource)
		{
			InitializeComponent();
			Initialize();
			ModelNameLabel.Text = resource.ModelName;
			Description.Text = resource.StatusMessage;
			// A drive letter of 'E' becomes "E:", the text StartButton_Click later sends on.
			DriveNameLabel.Text = driveLetter.ToString() + ":";
			StatusPictureBox.Image = GetStatusImage(resource.LifeStatus);
		}

		/// <summary>
		/// The separator is the 1-pixel line at y 99, the bottom edge of the row.
		/// </summary>
		public void HideSeparator()
		{
			separator.Visible = false;
		}

		/// <summary>
		/// Unknown and Cancel share the unsupported icon; any unlisted value shows the
		/// no-connection icon.
		/// </summary>
		private Bitmap GetStatusImage(LifeSpanStatus status)
		{
			switch (status)
			{
			case LifeSpanStatus.Bad:
				return Resources.ico_status_over_capacity;
			case LifeSpanStatus.Warning:
				return Resources.ico_status_exhaustion;
			case LifeSpanStatus.Normal:
				return Resources.ico_status_normal;
			case LifeSpanStatus.Unknown:
			case LifeSpanStatus.Cancel:
				return Resources.ico_status_unsupported;
			default:
				return Resources.ico_status_no_connection;
			}
		}

		private void Initialize()
		{
			DriveNameLabel.BackColor = SystemColors.Window;
			ModelNameLabel.BackColor = SystemColors.Window;
			StartButton.Image = Resources.ico_diagnosis_normal;
			MediaPictureBox.Image = Resources.ico_device_icon;
		}

		private void StartButton_MouseEnter(object sender, EventArgs e)
		{
			StartButton.Image = Resources.ico_diagnosis_hover;
		}

		private void StartButton_MouseLeave(object sender, EventArgs e)
		{
			StartButton.Image = Resources.ico_diagnosis_normal;
		}

		private void StartButton_MouseDown(object sender, MouseEventArgs e)
		{
			StartButton.Image = Resources.ico_diagnosis_pressed;
		}

		/// <summary>
		/// The image goes back to normal even if the pointer is still over the button.
		/// </summary>
		private void StartButton_MouseUp(object sender, MouseEventArgs e)
		{
			StartButton.Image = Resources.ico_diagnosis_normal;
		}

		private void StartButton_Click(object sender, EventArgs e)
		{
			// The parameterless constructor leaves this label as "Drive Name", so that text would
			// be passed instead.
			MediaInformationUtil.Instance.RunWithProgress(DriveNameLabel.Text, MainFormController.Instance.MainFormInstance);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ModelNameLabel = new System.Windows.Forms.Label();
			Description = new System.Windows.Forms.Label();
			DriveNameLabel = new System.Windows.Forms.Label();
			MediaPictureBox = new System.Windows.Forms.PictureBox();
			separator = new System.Windows.Forms.Label();
			StartButton = new System.Windows.Forms.Button();
			StatusPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)MediaPictureBox).BeginInit();
			((System.ComponentModel.ISupportInitialize)StatusPictureBox).BeginInit();
			SuspendLayout();
			ModelNameLabel.Location = new System.Drawing.Point(84, 28);
			ModelNameLabel.Name = "ModelNameLabel";
			ModelNameLabel.Size = new System.Drawing.Size(118, 15);
			ModelNameLabel.TabIndex = 2;
			ModelNameLabel.Text = "Model";
			Description.ForeColor = System.Drawing.SystemColors.WindowFrame;
			Description.Location = new System.Drawing.Point(36, 60);
			Description.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			Description.Name = "Description";
			Description.Size = new System.Drawing.Size(429, 39);
			Description.TabIndex = 3;
			Description.Text = "Description";
			DriveNameLabel.Location = new System.Drawing.Point(200, 28);
			DriveNameLabel.Name = "DriveNameLabel";
			DriveNameLabel.Size = new System.Drawing.Size(124, 15);
			DriveNameLabel.TabIndex = 4;
			DriveNameLabel.Text = "Drive Name";
			MediaPictureBox.Location = new System.Drawing.Point(20, 8);
			MediaPictureBox.Name = "MediaPictureBox";
			MediaPictureBox.Size = new System.Drawing.Size(54, 54);
			MediaPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			MediaPictureBox.TabIndex = 7;
			MediaPictureBox.TabStop = false;
			separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			separator.ForeColor = System.Drawing.Color.LightGray;
			separator.Location = new System.Drawing.Point(20, 99);
			separator.Name = "separator";
			separator.Size = new System.Drawing.Size(460, 1);
			separator.TabIndex = 0;
			StartButton.BackColor = System.Drawing.SystemColors.Window;
			StartButton.FlatAppearance.BorderSize = 0;
			StartButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			StartButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			StartButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			StartButton.ForeColor = System.Drawing.SystemColors.Window;
			StartButton.Image = Sony.SDScanUtility.Properties.Resources.ico_diagnosis_normal;
			StartButton.Location = new System.Drawing.Point(422, 21);
			StartButton.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			StartButton.Name = "StartButton";
			StartButton.Size = new System.Drawing.Size(43, 27);
			StartButton.TabIndex = 8;
			StartButton.UseVisualStyleBackColor = false;
			StartButton.Click += new System.EventHandler(StartButton_Click);
			StartButton.MouseDown += new System.Windows.Forms.MouseEventHandler(StartButton_MouseDown);
			StartButton.MouseEnter += new System.EventHandler(StartButton_MouseEnter);
			StartButton.MouseLeave += new System.EventHandler(StartButton_MouseLeave);
			StartButton.MouseUp += new System.Windows.Forms.MouseEventHandler(StartButton_MouseUp);
			StatusPictureBox.Location = new System.Drawing.Point(367, 13);
			StatusPictureBox.Name = "StatusPictureBox";
			StatusPictureBox.Size = new System.Drawing.Size(44, 44);
			StatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			StatusPictureBox.TabIndex = 9;
			StatusPictureBox.TabStop = false;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			CausesValidation = false;
			Controls.Add(StatusPictureBox);
			Controls.Add(StartButton);
			Controls.Add(MediaPictureBox);
			Controls.Add(DriveNameLabel);
			Controls.Add(Description);
			Controls.Add(ModelNameLabel);
			Controls.Add(separator);
			Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			Name = "FoldingPanel";
			Size = new System.Drawing.Size(483, 100);
			((System.ComponentModel.ISupportInitialize)MediaPictureBox).EndInit();
			((System.ComponentModel.ISupportInitialize)StatusPictureBox).EndInit();
			ResumeLayout(false);
		}
	}
}
