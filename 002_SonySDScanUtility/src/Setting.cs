namespace Sony.SDScanUtility
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Sony.SDScanUtility.Config;

    #region SettingXml

    /// <summary>
    /// Setting xml.
    /// </summary>
    /// <typeparam name="T">The type of the generic.</typeparam>
    [XmlRoot("root")]
    public class SettingXml<T> where T : new()
    {
        /// <summary>
        /// Setting xml constructor.
        /// </summary>
        public SettingXml()
        {
            // Version starts at 0 and is only what gets written to the "version" element; nothing
            // here compares it.
            this.Version = 0;
            this.Data = new SettingXmlForData<T>();
        }

        /// <summary>
        /// Version info.
        /// </summary>
        [XmlElement("version")]
        public double Version { get; set; }

        /// <summary>
        /// Data.
        /// </summary>
        [XmlElement("data")]
        public SettingXmlForData<T> Data { get; set; }
    }

    /// <summary>
    /// Setting xml data.
    /// </summary>
    /// <typeparam name="T">The type of the generic.</typeparam>
    public class SettingXmlForData<T> where T : new()
    {
        /// <summary>
        /// Setting xml data.
        /// </summary>
        public SettingXmlForData()
        {
            this.User = new SettingXmlForUser();
            // The new() constraint on T exists so this constructor can create the update section;
            // the same default object is used when the XML has no "update" element.
            this.Update = new T();
        }

        /// <summary>
        /// User.
        /// </summary>
        [XmlElement("user")]
        public SettingXmlForUser User { get; set; }

        /// <summary>
        /// Update
        /// </summary>
        [XmlElement("update")]
        public T Update { get; set; }
    }

    /// <summary>
    /// Setting xml user.
    /// </summary>
    public class SettingXmlForUser
    {
        /// <summary>
        /// Setting xml user.
        /// </summary>
        public SettingXmlForUser()
        { 
            // Both options default to on, so a settings file without "popup" or "autoupdate"
            // enables them.
            this.Popup = true;
            this.AutoUpdate = true;
        }

        /// <summary>
        /// Popup.
        /// </summary>
        [XmlElement("popup")]
        public bool Popup { get; set; }

        /// <summary>
        /// Auto update.
        /// </summary>
        [XmlElement("autoupdate")]
        public bool AutoUpdate { get; set; }

    }

    /// <summary>
    /// Update SettingXmlForUpdate
    /// </summary>
    public class SettingXmlForUpdateR
    {
        /// <summary>
        /// Setting Xml For ForUpdate
        /// </summary>
        public SettingXmlForUpdateR()
        {
            // IsNullable on the server and file name elements lets a null value be written as an
            // explicit nil element instead of being left out.
            this.ServerName = null;
            this.FileName = null;
            // These defaults apply whenever the element is missing from the file: the timeout,
            // retries and interval of SettingConfig.
            this.TimeOut = SettingConfig.TimeOut;
            this.Retry = SettingConfig.Retry;
            this.Interval = SettingConfig.Interval;
        }

        /// <summary>
        /// Server Name
        /// </summary>
        [XmlElement("servername", IsNullable = true)]
        public string ServerName { get; set; }

        /// <summary>
        /// File Name
        /// </summary>
        [XmlElement("filename", IsNullable = true)]
        public string FileName { get; set; }

        /// <summary>
        /// TimeOut
        /// </summary>
        [XmlElement("timeout")]
        public int TimeOut { get; set; }

        /// <summary>
        /// Retry
        /// </summary>
        [XmlElement("retry")]
        public int Retry { get; set; }

        /// <summary>
        /// Interval
        /// </summary>
        [XmlElement("interval")]
        public int Interval { get; set; }
    }

    /// <summary>
    /// Update SettingXmlForUpdateW
    /// </summary>
    public class SettingXmlForUpdateW
    {
        /// <summary>
        /// Setting Xml For ForUpdate
        /// </summary>
        public SettingXmlForUpdateW()
        {
            // This write-side type marks ServerName and FileName with XmlIgnore, so serializing it
            // never outputs them; only timeout, retry and interval are written, each defaulting to
            // 0.
            this.ServerName = null;
            this.FileName = null;
            this.TimeOut = 0;
            this.Retry = 0;
            this.Interval = 0;
        }

        /// <summary>
        /// Server Name
        /// </summary>
        [XmlIgnore]
        public string ServerName { get; set; }

        /// <summary>
        /// File Name
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// TimeOut
        /// </summary>
        [XmlElement("timeout")]
        public int TimeOut { get; set; }

        /// <summary>
        /// Retry
        /// </summary>
        [XmlElement("retry")]
        public int Retry { get; set; }

        /// <summary>
        /// Interval
        /// </summary>
        [XmlElement("interval")]
        public int Interval { get; set; }
    }

    #endregion
}
