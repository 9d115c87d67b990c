/*
 * Keeps a single settings file on disk and the SettingInfo loaded from it. StartupCheck writes a
 * file of SettingConfig defaults when none exists or when forced, then loads it. Loading
 * deserializes into the read-side XML model, validates and patches it in CheckForLoad, and builds
 * CurrentSetting only if it passes. SaveSetting runs the separate CheckForSave on a SettingInfo,
 * converts it to the write-side model stamped with SettingConfig.FileVersion and serializes it,
 * creating the folder with an extra access rule the first time. Both paths log failures and turn
 * exceptions into false or null results instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Sony.SDScanUtility.Config;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// 設定情報ユーティリティ
    /// </summary>
    internal class SettingUtil
    {
        /// <summary>
        /// Null until StartupCheck loads a valid file; a later StartupCheck whose load fails sets
        /// it back to null, while a failed Create leaves the previous value in place.
        /// </summary>
        private static SettingInfo _CurrentSetting;

        /// <summary>
        /// CurrentSetting
        /// </summary>
        public static SettingInfo CurrentSetting
        {
            get
            {
                return SettingUtil._CurrentSetting;
            }

            private set
            {
                SettingUtil._CurrentSetting = value;
            }
        }
        /// <summary>
        /// 起動時チェック
        /// </summary>
        /// <param name="forced">true:生成強制</param>
        /// <returns>true:正常</returns>
        /// <remarks>生成・読み込みを行う</remarks>
        public static bool StartupCheck(bool forced = false)
        {
            bool ret = false;

            // When forced, an existing file is overwritten with defaults, since Save opens it with
            // FileMode.Create; the file is then read back from disk rather than reusing the
            // in-memory defaults, so it passes through the same load validation.
            if (!SettingUtil.IsExist() || forced)
            {
                ret = SettingUtil.Create();
                if (ret)
                {
                    SettingUtil.CurrentSetting = SettingUtil.LoadSettings();

                    if (SettingUtil.CurrentSetting != null)
                    {
                        ret = true;
                    }
                }
            }
            else
            {
                SettingUtil.CurrentSetting = SettingUtil.LoadSettings();

                if (SettingUtil.CurrentSetting != null)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Setting.Xmlの存在をチェックします。
        /// </summary>
        /// <returns>true:存在する / false:存在しない</returns>
        private static bool IsExist()
        {
            // Only existence is tested; an unreadable or corrupt file still counts as present and
            // then fails later in LoadSettings.
            return File.Exists(SettingConfig.GetSettingFilePath());
        }

        /// <summary>
        /// Setting.Xmlを生成します。
        /// </summary>
        /// <returns>true:正常 / false:異常</returns>
        private static bool Create()
        {
            // A new SettingInfo has both parts present but empty update values, so every field
            // CheckForSave examines is filled from SettingConfig here; if any default is empty or
            // zero, SaveSetting refuses and Create returns false.
            SettingInfo info = new SettingInfo();

            info.User.Popup = SettingConfig.Popup;
            info.User.AutoUpdateCheck = SettingConfig.AutoUpdateCheck;
            info.Update.ServerName = SettingConfig.ServerName;
            info.Update.FileName = SettingConfig.FileName;
            info.Update.Interval = SettingConfig.Interval;
            info.Update.Retry = SettingConfig.Retry;
            info.Update.TimeOut = SettingConfig.TimeOut;

            return SettingUtil.SaveSetting(info);
        }

        /// <summary>
        /// 設定ファイルから値を取得します。
        /// </summary>
        private static SettingInfo LoadSettings()
	    {
		    // Any failure to open, parse or deserialize the file, such as a missing file, denied
		    // access or a DOCTYPE in it, is caught below, logged, and reported only as a null
		    // result.
		    SettingInfo info = null;

		    try 
		    {
                SettingXml<SettingXmlForUpdateR> xml = SettingUtil.Load(SettingConfig.GetSettingFilePath());

                // 妥当性検査
			    if(SettingUtil.CheckForLoad(xml))
			    {
				    // By now CheckForLoad may have written SettingConfig defaults into a null
				    // ServerName or FileName of the xml, so those defaults are what the
				    // SettingInfo receives.
				    info = new SettingInfo(xml);
			    }
		    }
		    catch(Exception ex)
		    {
                TraceLib.Error(TraceStringApplication.SettingUtil_LoadSettings_Exception);
                TraceLib.Error(ex);
			    info = null;
		    }

		    return info;
	    }

        /// <summary>
        /// 設定情報を保存します。
        /// </summary>
        /// <param name="info">設定情報</param>
        /// <returns>true:正常 / false:異常</returns>
        public static bool SaveSetting(SettingInfo info)
	    {
		    // Nothing is written when validation fails; exceptions from creating the folder,
		    // setting its access rule or writing the file are logged and give false.
		    bool ret = false;

		    try 
		    {
			    if(SettingUtil.CheckForSave(info))
			    {
				    // The file is stamped with the current FileVersion, whatever version it was
				    // read with.
				    SettingXml<SettingXmlForUpdateW> xml =  SettingInfo.GetSettingXml(SettingConfig.FileVersion, info);
				    SettingUtil.Save(SettingConfig.GetSettingFilePath(), xml);
				    ret = true;
			    }
		    }
		    catch (Exception ex)
		    {
                TraceLib.Error(TraceStringApplication.SettingUtil_SaveSetting_Exception);
				TraceLib.Error(ex);
				ret = false;
		    }

		    return ret;
	    }

        #region "XMLチェック"
        /// <summary>
        /// 設定ファイルチェック（読み込み用）
        /// </summary>
        /// <param name="xml">設定ファイル</param>
        /// <returns>true:正常 / false:異常</returns>
        private static bool CheckForLoad(SettingXml<SettingXmlForUpdateR> xml)
        {
            // Every check runs even after one fails, so one load logs each invalid key; ret only
            // moves from true to false. A file version above SettingConfig.FileVersion is rejected
            // and a lower or equal one accepted: with FileVersion 1.0, a file of 1.1 fails and one
            // of 0.9 passes.
            bool ret = true;

            if (xml == null)
            {
                ret = false;
                TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_XML);
            }
            else
            {
                if (SettingConfig.FileVersion < xml.Version)
                {
                    ret = false;
                    TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_Version);
                }

                if (xml.Data == null)
                {
                    ret = false;
                    TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_Data);
                }
                else
                {
                    // A missing User fails the check, but Update is still examined so both
                    // problems are logged.
                    if (xml.Data.User == null)
                    {
                        ret = false;
                        TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_User);
                    }

                    if (xml.Data.Update == null)
                    {
                        ret = false;
                        TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_Update);
                    }
                    else
                    {
                        // A null ServerName is replaced by the SettingConfig default and passes,
                        // while an empty string is kept and rejected; FileName below follows the
                        // same rule.
                        if (xml.Data.Update.ServerName == null)
                        {
                            xml.Data.Update.ServerName = SettingConfig.ServerName;
                        }
                        if (xml.Data.Update.ServerName == string.Empty)
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_ServerName);
                        }

                        if (xml.Data.Update.FileName == null)
                        {
                            xml.Data.Update.FileName = SettingConfig.FileName;
                        }
                        if (xml.Data.Update.FileName == string.Empty)
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_FileName);
                        }

                        // new Uri accepts only an absolute URI here, so a server name with no
                        // scheme, such as a bare host name, makes the joined string throw and
                        // fails the check.
                        if(!URICheck(xml.Data.Update.ServerName + "\\" + xml.Data.Update.FileName))
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_URI);
                        }

                        // Only zero is rejected for TimeOut, Retry and Interval; a negative value
                        // passes here and in CheckForSave.
                        if (xml.Data.Update.TimeOut == 0)
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_TimeOut);
                        }

                        if (xml.Data.Update.Retry == 0)
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_Retry);
                        }

                        if (xml.Data.Update.Interval == 0)
                        {
                            ret = false;
                            TraceLib.Error(TraceStringApplication.SettingUtil_XML_InvalidKey_Interval);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// URLをチェックします。
        /// </summary>
        /// <param name="uri">URL</param>
        /// <returns>true:正常 / false:異常</returns>
        private static bool URICheck(string uri)
        {
            // Only whether parsing succeeds matters; the Uri object is discarded and any exception
            // is logged and turned into false.
            bool ret = false;

            try
            {
                new Uri(uri);
                ret = true;
            }
            catch(Exception ex)
            {
                TraceLib.Error(ex);
            }

            return ret;
        }

        /// <summary>
        /// 設定ファイルチェック（保存用）
        /// </summary>
        /// <param name="info">設定情報</param>
        /// <returns>true:正常 / false:異常</returns>
        private static bool CheckForSave(SettingInfo info)
        {
            // Unlike CheckForLoad, this changes nothing: a null or empty ServerName or FileName is
            // rejected rather than filled with a default, and neither the URI nor a version is
            // checked. Every check runs, so each failure is logged.
            bool ret = true;

            if (info == null)
            {
                ret = false;
                TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_Info);
            }
            else
            {
                if (info.User == null)
                {
                    ret = false;
                    TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_User);
                }

                if (info.Update == null)
                {
                    ret = false;
                    TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_Update);
                }
                else
                {
                    if (info.Update.ServerName == null || info.Update.ServerName == string.Empty)
                    {
                        TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_ServerName);
                        ret = false;
                    }

                    if (info.Update.FileName == null || info.Update.FileName == string.Empty)
                    {
                        TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_FileName);
                        ret = false;
                    }

                    if (info.Update.TimeOut == 0)
                    {
                        ret = false;
                        TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_TimeOut);
                    }

                    if (info.Update.Retry == 0)
                    {
                        ret = false;
                        TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_Retry);
                    }

                    if (info.Update.Interval == 0)
                    {
                        ret = false;
                        TraceLib.Error(TraceStringApplication.SettingUtil_DATA_InvalidKey_Interval);
                    }
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="path">保存先</param>
        /// <param name="xml">設定ファイル</param>
        private static void Save(string path, SettingXml<SettingXmlForUpdateW> xml)
	    {
            // The folder is ensured first because FileStream does not create missing directories;
            // FileMode.Create then replaces any existing contents, so the file holds only the new
            // XML.
            SettingUtil.CreateDirectory(Path.GetDirectoryName(path));

            using (FileStream fs = new FileStream(path, FileMode.Create))
		    {
                XmlSerializer serializer = new XmlSerializer(typeof(SettingXml<SettingXmlForUpdateW>));
			    serializer.Serialize(fs, xml);
		    }
	    }

        /// <summary>
        /// ディレクトリを生成します
        /// </summary>
        /// <param name="path">作成先</param>
        private static void CreateDirectory(string path)
        {
            // Nothing is done for a folder that already exists, so the access rule is applied only
            // when this call creates it. SetAccessRule replaces any existing allow rule for
            // Everyone on the folder with this one, and with no inheritance flags the rule covers
            // the folder itself, not the files written into it.
            if (!System.IO.Directory.Exists(path))
            {
                //ディレクトリ作成
                System.IO.Directory.CreateDirectory(path);

                //This folder only: each settings file keeps what it inherits from the application data folder, so only its creator may change it
                InheritanceFlags inheritanceFlags = InheritanceFlags.None;
                PropagationFlags propagationFlags = PropagationFlags.None;

                //Everyone: may read the folder and create a settings file of their own in it
                FileSystemAccessRule accessRule
                    = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute | FileSystemRights.CreateFiles, inheritanceFlags, propagationFlags, AccessControlType.Allow);

                //ディレクトリのアクセス権限を操作するにはアクセス制御セキュリティを使用する
                DirectorySecurity dirSecurity = System.IO.Directory.GetAccessControl(path);

                //アクセス権を追加する
                dirSecurity.SetAccessRule(accessRule);

                //作成したディレクトリにアクセスルールを追加
                System.IO.Directory.SetAccessControl(path, dirSecurity);
            }
        }

        /// <summary>
        /// 読込
        /// </summary>
        /// <param name="path">読込先</param>
        /// <returns>SettingXmlフォーマット</returns>
        private static SettingXml<SettingXmlForUpdateR> Load(string path)
	    {
		    // FileMode.Open throws when the file is missing, which LoadSettings catches. The
		    // reader prohibits DTDs, so a file with a DOCTYPE throws instead of being expanded,
		    // and the null resolver stops any external resource from being fetched; errors inside
		    // the XML surface from Deserialize as InvalidOperationException.
		    SettingXml<SettingXmlForUpdateR> result = null;

		    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
		    {
			    XmlSerializer serializer = new XmlSerializer(typeof(SettingXml<SettingXmlForUpdateR>));
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                {
                    result = (SettingXml<SettingXmlForUpdateR>)serializer.Deserialize(reader);
                }
		    }

		    return result;
	    }
    }
}
