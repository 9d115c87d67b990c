/*
 * Holds the update-check settings: where to fetch the update file and how long and how often to
 * try. The copy constructor and the one taking the read-side XML model each copy all five values,
 * and the default constructor leaves the strings null and the numbers zero.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// 更新設定情報
    /// </summary>
    /// <remarks>Viewで使用</remarks>
    class UpdateSetting
    {
        public UpdateSetting()
        { }

        public UpdateSetting(UpdateSetting setting)
        {
            this.ServerName = setting.ServerName;
            this.FileName = setting.FileName;
            this.TimeOut = setting.TimeOut;
            this.Retry = setting.Retry;
            this.Interval = setting.Interval;
        }

        public UpdateSetting(SettingXmlForUpdateR xml)
        {
            this.ServerName = xml.ServerName;
            this.FileName = xml.FileName;
            this.TimeOut = xml.TimeOut;
            this.Retry = xml.Retry;
            this.Interval = xml.Interval;
        }

        /// <summary>
        /// URLを取得する。
        /// </summary>
        public string URI
        {
            get
            {
                // Plain concatenation with no separator: ServerName "a/" and FileName "b.xml" give
                // "a/b.xml", so ServerName must end with the separator itself; a null part counts
                // as empty.
                return ServerName + FileName;
            }
        }

        /// <summary>
        /// サーバ名
        /// </summary>
        public string ServerName { set; get; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { set; get; }

        /// <summary>
        /// HTTPタイムアウト
        /// </summary>
        public int TimeOut { set; get; }

        /// <summary>
        /// リトライ回数
        /// </summary>
        public int Retry { set; get; }

        /// <summary>
        /// リトライインターバル
        /// </summary>
        public int Interval { set; get; }
    }
}
