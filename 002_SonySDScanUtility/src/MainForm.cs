/*
 * The main window holds a menu bar, a title strip with two labels, and a list panel of media
 * entries keyed by a char. The constructor sets the font, builds the designer controls, raises
 * IsProgress, and applies the fixed dialog style and the localized strings. Load checks that a
 * current setting exists, builds the menus from it and clears IsProgress. UpdateMediaInformation
 * can be called from any thread; it hands the dictionary to the list panel on the UI thread. Each
 * menu handler saves a checkbox state to the user settings, starts an update check, or shows help
 * or the about dialog, and logs any exception instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Sony.SDScanUtility.MultilingualResource;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// メインフォームクラスです。
    /// </summary>
    public class MainForm : Form
    {
        #region コンストラクタ

        /// <summary>
        /// MainFormクラスの新しいインスタンスを作成します。
        /// </summary>
        public MainForm()
        {
            // The form font is set first, so every control that sets no font of its own inherits
            // it.
            this.Font = new Font("Meiryo UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));

            // This must run before FormInitialization, which touches DriveNameLabel and
            // ModelNameLabel; both are still null until InitializeComponent creates them.
            InitializeComponent();
            // IsProgress stays true from construction until Load completes. If Load exits early
            // because no setting is loaded, it is never cleared.
            this.IsProgress = true;

            FormInitialization();
        }

        #endregion

        #region 公開プロパティ

        /// <summary>
        /// 情報取得中か
        /// </summary>
        public bool IsProgress
        {
            // Only the form itself can change IsProgress; other code can only read it.
            get;
            private set;
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// メディア情報の更新を行います。
        /// </summary>
        public void UpdateMediaInformation(Dictionary<char, MediaInformationResource> resource)
        {
            // A call from a worker thread is sent to the UI thread with Invoke, which runs this
            // same method there, where InvokeRequired is false. Invoke blocks the caller until
            // that call ends, and the return keeps the body from running a second time on the
            // wrong thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<Dictionary<char, MediaInformationResource>>(UpdateMediaInformation), resource);
                return;
            }

            try
            {
                // The dictionary is passed on unchanged. A failure here is logged and swallowed,
                // so the thread that called Invoke never receives the exception.
                MediaListPanel.Synchronize(resource);
            }
            catch (Exception exp)
            {
                // 失敗
                TraceLib.Error(TraceStringApplication.MainForm_UpdateMediaInformation);
                TraceLib.Error(exp);
            }
        }
        #endregion

        #region 非公開イベントハンドラ

        /// <summary>
        /// フォームを閉じる時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// フォームを読み込む時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // SetMenuItem reads CurrentSetting.User, so without a setting the user sees an error
            // and the application exits. Application.Exit does not end this method, so the return
            // is what keeps SetMenuItem from dereferencing null.
            if (SettingUtil.CurrentSetting == null)
            {
                MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                Application.Exit();
                return;
            }

            // メニューバー生成
            this.SetMenuItem();
            // 位置及び大きさ
            SetPositionAndSize();
            this.IsProgress = false;
        }

        /// <summary>
        /// フォーム表示後の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MainForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 「自動通知」メニュークリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void autonotificationMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // With CheckOnClick set, Checked has already toggled by the time Click fires, so
                // it holds the new state. The cast assumes the sender is the settings menu item,
                // the only item wired to this handler.
                SettingUtil.CurrentSetting.User.Popup = ((ToolStripMenuItem)sender).Checked;
                SettingUtil.SaveSetting(SettingUtil.CurrentSetting);
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_AutomaticNotificationCheckBox_CheckedChanged_Exception);
                TraceLib.Error(exp);
            }
        }

        /// <summary>
        /// 「終了」メニュークリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Application.Exit closes the open forms, which raises FormClosing on this form.
                Application.Exit();
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_exitMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        /// <summary>
        /// 「ヘルプ」メニュークリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void howtouseMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The help path is the startup folder joined by a backslash to the relative path
                // from the resources, so that resource must not start with a separator of its own.
                Help.ShowHelp(this, Application.StartupPath + "\\" + MultilingualResource.MultilingualResource.HelpFilePath);
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_howtouseMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        private void manualupdateMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The form passes itself to the update controller.
                UpdateController.Instance.ManualUpdateStart(this);
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_manualupdateMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        private void autoupdateMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // As in the notification handler, Checked already holds the toggled state. The
                // value is saved at once, so it survives a restart.
                SettingUtil.CurrentSetting.User.AutoUpdateCheck = ((ToolStripMenuItem)sender).Checked;
                SettingUtil.SaveSetting(SettingUtil.CurrentSetting);
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_autoupdateMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        //　「バージョン確認」メニュークリック時の処理を行います。
        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The using block disposes the dialog once the modal ShowDialog returns. Because
                // this form is passed as owner, CenterParent centers the dialog over it.
                using (AboutDlg aboutDlg = new AboutDlg
                {
                    StartPosition = FormStartPosition.CenterParent
                })
                {
                    aboutDlg.ShowDialog(this);
                }
            }
            catch (Exception exp)
            {
                TraceLib.Error(TraceStringApplication.MainForm_aboutMenuItem_Click_Exception);
                TraceLib.Error(exp);
            }
        }

        #endregion

        #region 非公開メソッド

        /// <summary>
        /// フォームを初期化します
        /// </summary>
        private void FormInitialization()
        {
			// ----------------
            // - 共通スタイル -
            // ----------------
            // 枠維持
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // コントロール移動ハンドル
            this.SizeGripStyle = SizeGripStyle.Hide;
            // 背景スタイル
            this.BackColor = SystemColors.Window;
            // 最大化ボタン無効
            this.MaximizeBox = false;
            // 最小化ボタン無効
            this.MinimizeBox = false;
            this.Icon = Properties.Resources.CFexpress_win;
			
            // The two labels get the same background as the form, which FormInitialization sets to
            // the window color.
            this.DriveNameLabel.BackColor = SystemColors.Window;
            this.ModelNameLabel.BackColor = SystemColors.Window;
            SetString();
        }

        /// <summary>
        /// ウィンドウの位置、大きさの設定を行います。
        /// </summary>
        private void SetPositionAndSize()
        {
            // Only the start position is set here. The size stays the designer ClientSize of 500
            // by 347, and the FixedDialog border prevents resizing.
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// 文字列のリソースを設定します。
        /// </summary>
        private void SetString()
        {
            // All visible text comes from MultilingualResource, so the designer placeholder texts
            // are replaced before the form is shown.
            this.Text = MultilingualResource.MultilingualResource.ApplicationName;
            this.DriveNameLabel.Text = MultilingualResource.MultilingualResource.Main_DriveName;
            this.ModelNameLabel.Text= MultilingualResource.MultilingualResource.Main_ModelName;
        }

        /// <summary>
        /// メニューの項目を設定します。
        /// </summary>
        private void SetMenuItem()
        {
			// ファイル
            ToolStripMenuItem fileMenuItem = new ToolStripMenuItem();
            fileMenuItem.Text = MultilingualResource.MultilingualResource.Menu_File;
            // Top-level menus appear in the order they are added: File, Settings, Update, Help.
            this.MainMenuStrip.Items.Add(fileMenuItem);
            ToolStripMenuItem exitMenuItem = new ToolStripMenuItem();
            exitMenuItem.Text = MultilingualResource.MultilingualResource.Menu_Exit;
            exitMenuItem.Click += new EventHandler(this.exitMenuItem_Click);
            fileMenuItem.DropDownItems.Add(exitMenuItem);

            // オプション
            ToolStripMenuItem settingsMenuItem = new ToolStripMenuItem();
            settingsMenuItem.Text = MultilingualResource.MultilingualResource.Menu_Settings;
            this.MainMenuStrip.Items.Add(settingsMenuItem);
            ToolStripMenuItem autoPopupMenuItem = new ToolStripMenuItem();
            autoPopupMenuItem.Text = MultilingualResource.MultilingualResource.Main_AutoPopup;
            // The check state starts from the saved setting. This line is only reached after the
            // Load guard has confirmed that CurrentSetting is not null.
            autoPopupMenuItem.Checked = SettingUtil.CurrentSetting.User.Popup;
            autoPopupMenuItem.CheckOnClick = true;
            autoPopupMenuItem.Click += new EventHandler(this.autonotificationMenuItem_Click);
            settingsMenuItem.DropDownItems.Add(autoPopupMenuItem);

            // アップデート
            ToolStripMenuItem updateMenuItem = new ToolStripMenuItem();
            updateMenuItem.Text = MultilingualResource.MultilingualResource.Munu_Update;
            this.MainMenuStrip.Items.Add(updateMenuItem);
            ToolStripMenuItem updateCheckSubMenuItem = new ToolStripMenuItem();
            updateCheckSubMenuItem.Text = MultilingualResource.MultilingualResource.Menu_CheckUpdate;
            updateCheckSubMenuItem.Click += new EventHandler(this.manualupdateMenuItem_Click);
            updateMenuItem.DropDownItems.Add(updateCheckSubMenuItem);
            // The separator divides the manual update check from the automatic-check toggle below
            // it.
            updateMenuItem.DropDownItems.Add(new ToolStripSeparator());                                             //セパレータ
            // Like autoPopupMenuItem, this item toggles itself, and its handler saves the new
            // state.
            ToolStripMenuItem autoupdateItem = new ToolStripMenuItem();
            autoupdateItem.Text = MultilingualResource.MultilingualResource.Menu_AutoUpdateCheckSetting;
            autoupdateItem.Checked = SettingUtil.CurrentSetting.User.AutoUpdateCheck;
            autoupdateItem.CheckOnClick = true;
            autoupdateItem.Click += new EventHandler(this.autoupdateMenuItem_Click);
            updateMenuItem.DropDownItems.Add(autoupdateItem);

            //　ヘルプ
            ToolStripMenuItem helpMenuItem = new ToolStripMenuItem();
            helpMenuItem.Text = MultilingualResource.MultilingualResource.Menu_Help;
            this.MainMenuStrip.Items.Add(helpMenuItem);
            ToolStripMenuItem usingGuideMenuItem = new ToolStripMenuItem();
            usingGuideMenuItem.Text = MultilingualResource.MultilingualResource.Menu_HowToUse;
            usingGuideMenuItem.Click += new EventHandler(this.howtouseMenuItem_Click);
            helpMenuItem.DropDownItems.Add(usingGuideMenuItem);
            ToolStripMenuItem aboutMenuItem = new ToolStripMenuItem();
            aboutMenuItem.Text = MultilingualResource.MultilingualResource.Menu_AboutVersion;
            aboutMenuItem.Click += new EventHandler(this.aboutMenuItem_Click);
            helpMenuItem.DropDownItems.Add(aboutMenuItem);
        }

        #endregion

		#region リソース解放

		/// <summary>
		/// リソースを解放します。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true。アンマネージ リソースのみを破棄する場合は false。</param>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so the null check is what keeps this
			// from throwing.
			if (disposing && (components != null)) {
				components.Dispose();
			}

			// 親クラスのDisposeを呼び出します。
			base.Dispose(disposing);
		}

        #endregion


        #region Windows フォーム デザイナからの生成コード
        // 注意
        //「コンポーネント デザイナ」が必要とする変数。
        // この変数の変更は、コンポーネント デザイナを使って行ってください。
        // コード エディタを使って変更しないでください。
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The designer gives this menu strip no items; SetMenuItem fills it during Load.
        /// </summary>
        private MenuStrip MainMenuStrip;
        private Label DriveNameLabel;
        private Label ModelNameLabel;
        /// <summary>
        /// This panel receives every dictionary passed to UpdateMediaInformation; it is anchored on
        /// all sides and scrolls when its content overflows.
        /// </summary>
        private ListPanel MediaListPanel;
        private Panel TitlePanel;

        // 注意 - 変更は、コンポーネント デザイナを使って行ってください。
        // コード エディタを使って変更しないでください。
        private void InitializeComponent()
        {
            this.MainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.DriveNameLabel = new System.Windows.Forms.Label();
            this.ModelNameLabel = new System.Windows.Forms.Label();
            this.TitlePanel = new System.Windows.Forms.Panel();
            this.Separator = new System.Windows.Forms.Label();
            this.MediaListPanel = new Sony.SDScanUtility.ListPanel();
            this.TitlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenuStrip
            // 
            this.MainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.MainMenuStrip.Name = "MainMenuStrip";
            this.MainMenuStrip.Size = new System.Drawing.Size(500, 24);
            this.MainMenuStrip.TabIndex = 0;
            this.MainMenuStrip.Text = "MainMenuStrip";
            // 
            // DriveNameLabel
            // 
            this.DriveNameLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.DriveNameLabel.Location = new System.Drawing.Point(200, 5);
            this.DriveNameLabel.Margin = new System.Windows.Forms.Padding(0);
            this.DriveNameLabel.Name = "DriveNameLabel";
            this.DriveNameLabel.Size = new System.Drawing.Size(124, 13);
            this.DriveNameLabel.TabIndex = 1;
            this.DriveNameLabel.Text = "DriveNameLabel";
            this.DriveNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ModelNameLabel
            // 
            this.ModelNameLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ModelNameLabel.Location = new System.Drawing.Point(84, 5);
            this.ModelNameLabel.Margin = new System.Windows.Forms.Padding(0);
            this.ModelNameLabel.Name = "ModelNameLabel";
            this.ModelNameLabel.Size = new System.Drawing.Size(100, 13);
            this.ModelNameLabel.TabIndex = 3;
            this.ModelNameLabel.Text = "ModelNameLabel";
            this.ModelNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TitlePanel
            // 
            this.TitlePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TitlePanel.Controls.Add(this.Separator);
            this.TitlePanel.Controls.Add(this.ModelNameLabel);
            this.TitlePanel.Controls.Add(this.DriveNameLabel);
            this.TitlePanel.Location = new System.Drawing.Point(0, 24);
            this.TitlePanel.Name = "TitlePanel";
            this.TitlePanel.Size = new System.Drawing.Size(500, 23);
            this.TitlePanel.TabIndex = 10;
            // 
            // Separator
            // 
            this.Separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Separator.Location = new System.Drawing.Point(0, 21);
            this.Separator.Name = "Separator";
            this.Separator.Size = new System.Drawing.Size(500, 1);
            this.Separator.TabIndex = 4;
            // 
            // MediaListPanel
            // 
            this.MediaListPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MediaListPanel.AutoScroll = true;
            this.MediaListPanel.Location = new System.Drawing.Point(0, 47);
            this.MediaListPanel.Margin = new System.Windows.Forms.Padding(0);
            this.MediaListPanel.Name = "MediaListPanel";
            this.MediaListPanel.Size = new System.Drawing.Size(500, 300);
            this.MediaListPanel.TabIndex = 9;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(500, 347);
            this.Controls.Add(this.TitlePanel);
            this.Controls.Add(this.MediaListPanel);
            this.Controls.Add(this.MainMenuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.TitlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The separator is a label 500 wide and 1 high with a 3D border, drawn at y 21 inside the
        /// 23-high title panel as a dividing line.
        /// </summary>
        private Label Separator;
        #endregion
    
        /// <summary>
        /// ドライブ番号(アルファベット)とドライブ名をペアにしたコンボボックスサブクラス
        /// </summary>
        private class ComboBoxItem
        {
            /// <summary>
            /// 表示文字列
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// ドライブ番号（アルファベット）
            /// </summary>
            public string DriveLetter { get; set; }

            /// <summary>
            /// デフォルトコンストラクタ
            /// </summary>
            public ComboBoxItem()
            {
                // The default constructor uses empty strings, so ToString returns an empty string,
                // never null.
                this.Text = string.Empty;
                this.DriveLetter = string.Empty;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ComboBoxItem(string text, string driveLetter)
            {
                // The arguments are stored as given, with no null check, so ToString can return
                // null if text is null.
                this.Text = text;
                this.DriveLetter = driveLetter;
            }

            /// <summary>
            /// 文字列表現
            /// </summary>
            public override string ToString()
            {
                // A ComboBox shows each item's ToString, so only Text is displayed and DriveLetter
                // stays hidden.
                return this.Text;
            }
        }
    }
}
