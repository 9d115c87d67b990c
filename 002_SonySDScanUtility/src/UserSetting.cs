/*
 * Holds the two user switches, both off for a new instance. The copy constructor and the one
 * taking the XML user element copy both values, with the element's AutoUpdate becoming
 * AutoUpdateCheck; a null argument to either throws NullReferenceException.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// ユーザ設定情報
    /// </summary>
    /// <remarks>Viewで使用</remarks>
    class UserSetting
    {
        public UserSetting()
        {
            this.Popup = false;
            this.AutoUpdateCheck = false;
        }

        public UserSetting(UserSetting setting)
        {
            this.Popup = setting.Popup;
            this.AutoUpdateCheck = setting.AutoUpdateCheck;
        }

        public UserSetting(SettingXmlForUser xml)
        {
            this.Popup = xml.Popup;
            this.AutoUpdateCheck = xml.AutoUpdate;
        }

        /// <summary>
        /// 機器接続通知
        /// </summary>
        public bool Popup { set; get; }

        /// <summary>
        /// 起動時アップデート
        /// </summary>
        public bool AutoUpdateCheck { set; get; }
    }
}
