/*
 * Holds a user-settings part and an update-settings part and converts them to and from the
 * serialized settings. One constructor reads the read-side XML model. The copy constructor builds
 * fresh parts, so a copy can be changed without touching the source. GetSettingXml fills the
 * write-side model with a given version.
 */
using System;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// 設定情報
    /// </summary>
    /// <remarks>Viewで使用。Modelへはnewして渡す。</remarks>
    internal class SettingInfo
    {
        public SettingInfo()
        {
            this.User = new UserSetting();
            this.Update = new UpdateSetting();
        }

        public SettingInfo(SettingXml<SettingXmlForUpdateR> xml)
        {
            this.User = new UserSetting(xml.Data.User);
            this.Update = new UpdateSetting(xml.Data.Update);
        }

        public SettingInfo(SettingInfo info)
        {
            this.Update = new UpdateSetting(info.Update);
            this.User = new UserSetting(info.User);
        }

        /// <summary>
        /// SettingXmlを取得します。
        /// </summary>
        public static SettingXml<SettingXmlForUpdateW> GetSettingXml(double version, SettingInfo info)
        {
            // The nested initializers assign into Data, Data.User and Data.Update rather than
            // creating them, so SettingXml<SettingXmlForUpdateW> must construct those objects
            // itself or this throws NullReferenceException; AutoUpdateCheck is written out as
            // AutoUpdate.
            return new SettingXml<SettingXmlForUpdateW>()
            {
                Version = version,
                Data =
                {
                    User =
                    {
                        Popup = info.User.Popup,
                        AutoUpdate = info.User.AutoUpdateCheck
                    },
                    Update =
                    {
                        ServerName = info.Update.ServerName,
                        FileName = info.Update.FileName,
                        TimeOut = info.Update.TimeOut,
                        Retry = info.Update.Retry,
                        Interval = info.Update.Interval
                    }
                }
            };
        }

        /// <summary>
        /// ユーザ設定
        /// </summary>
        public UserSetting User { set; get; }

        /// <summary>
        /// 更新設定
        /// </summary>
        public UpdateSetting Update { set; get; }
    }
}
