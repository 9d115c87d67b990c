/*
 * Reads, writes and validates the update information XML. GetFromString deserializes text into
 * UpdateInformationXML and then runs CheckData. CheckData walks the fields in a fixed order:
 * format version, last update, app info, distribution, then distribution URI. At the first problem
 * it throws UpdateInformationXMLException naming the failing step and the reason, so only a
 * document that passes every check becomes an UpdateInformation. Reading from a file returns null
 * on failure, writing to a file logs and swallows errors, and string parsing logs and rethrows as
 * a Deserialize error.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Sony.SDScanUtility
{
    internal static class UpdateInformationXMLUtilirty
    {
        /// <summary>
        /// 更新情報XMLデータを文字列から取得
        /// </summary>
        /// <param name="data">更新情報XMLデータ文字列</param>
        /// <returns>更新情報データ</returns>
        public static UpdateInformation GetFromString(string data)
        {
            // Deserialization runs first, so malformed XML fails at the Deserialize step before
            // any field is checked.
            return CheckData(GetXMLFromString(data));
        }

        /// <summary>
        /// ファイルから更新情報XMLデータを取得
        /// </summary>
        /// <param name="filename">更新情報ファイル名</param>
        /// <returns>更新情報XMLデータ</returns>
        public static UpdateInformationXML GetXMLFromFile(string filename)
        {
            // Any failure, such as a missing file or XML that does not match the type, yields null
            // instead of an exception, so callers must test for null.
            try
            {
                var serializer = new XmlSerializer(typeof(UpdateInformationXML));
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    return (UpdateInformationXML)(serializer.Deserialize(stream));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 文字列から情報XMLデータを取得
        /// </summary>
        /// <param name="data">更新情報XMLデータ文字列</param>
        /// <returns>更新情報XMLデータ</returns>
        private static UpdateInformationXML GetXMLFromString(string data)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(UpdateInformationXML));
                using (var stream = new StringReader(data))
                {
                    return (UpdateInformationXML)(serializer.Deserialize(stream));
                }
            }
            catch (Exception err)
            {
                // Every exception, including one from a null data string, is logged and replaced
                // by a single Deserialize error, so the original cause appears only in the trace
                // log.
                TraceLib.Error(err);
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Deserialize,
                        UpdateInformationXMLException.BreakReason.Deserialize);
            }
        }

        /// <summary>
        /// 更新情報XMLデータをファイルに出力
        /// </summary>
        /// <param name="xml">更新情報XMLデータ</param>
        /// <param name="path">更新情報ファイル名</param>
        public static void SetXMLToFile(UpdateInformationXML xml, string path)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(UpdateInformationXML));
                // FileMode.Create overwrites an existing file, and errors are only logged, so
                // callers get no signal that the write failed.
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    serializer.Serialize(stream, xml);
                }
            }
            catch (Exception err)
            {
                TraceLib.Error(err);
            }
        }

        /// <summary>
        /// 更新情報XMLデータの妥当性チェック
        /// </summary>
        /// <param name="xml">更新情報XMLデータ</param>
        /// <returns>更新情報データ</returns>
        private static UpdateInformation CheckData(UpdateInformationXML xml)
        {
            #region Version

            // The format version must be present, split into exactly two integers, and be no older
            // than the expected format version. Each failure gives its own reason: Null, Length,
            // Format or Value.
            if (xml.Version == null || xml.Version == string.Empty)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Version,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            // The catch turns a parse failure from VersionSplit into Format. "2.x" has a
            // non-integer segment and gives Format, while "2.0.1" parses to three values and gives
            // Length.
            try
            {
                var version = XMLUtility.VersionSplit(xml.Version);
                if (version.Length != 2)
                {
                    throw
                        new UpdateInformationXMLException(
                            UpdateInformationXMLException.ErrorStep.Version,
                            UpdateInformationXMLException.BreakReason.Length);
                }
            }
            catch (XMLBreakException)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Version,
                        UpdateInformationXMLException.BreakReason.Format);
            }
            // Runs only after the two-part check, so FileFormatVersionCheck can index both
            // segments. "-1.0" parses but is rejected here as Value.
            if (!FileFormatVersionCheck(xml.Version))
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Version,
                        UpdateInformationXMLException.BreakReason.Value);
            }
            #endregion

            #region LastUpdate
            // LastUpdate, like ReleaseDate below, is only checked for null; its content is not
            // validated here.
            if (xml.LastUpdate == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.LastUpdate,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            #endregion

            #region AppInfo
            if (xml.AppInfo == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.AppInfo,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            if (xml.AppInfo.Ver == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.AppInfo_Ver,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            // An application version needs exactly three non-negative integers. "1.2.3" passes,
            // "1.2" gives Length, "1.-2.3" gives Value and "1.x.3" gives Format.
            if (xml.AppInfo.Ver.Value == null || xml.AppInfo.Ver.Value == string.Empty)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.AppInfo_Ver_Value,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            try
            {
                var version = XMLUtility.VersionSplit(xml.AppInfo.Ver.Value);
                if (version.Length != 3)
                {
                    throw
                        new UpdateInformationXMLException(
                            UpdateInformationXMLException.ErrorStep.AppInfo_Ver_Value,
                            UpdateInformationXMLException.BreakReason.Length);
                }
                if (version[0] < 0 || version[1] < 0 || version[2] < 0)
                {
                    throw
                        new UpdateInformationXMLException(
                            UpdateInformationXMLException.ErrorStep.AppInfo_Ver_Value,
                            UpdateInformationXMLException.BreakReason.Value);
                }
            }
            catch (XMLBreakException)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.AppInfo_Ver_Value,
                        UpdateInformationXMLException.BreakReason.Format);
            }
            if (xml.AppInfo.Ver.ReleaseDate == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.AppInfo_Ver_ReleaseDate,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            #endregion

            #region Distribution

            // Each level is checked before the next one is read, so the URI checks below never
            // dereference a null Distributions or Distribution2.
            if (xml.Distributions == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            if (xml.Distributions.Distribution2 == null)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions_Distribution,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            #endregion

            #region Distribution_URI
            if (xml.Distributions.Distribution2.URI == null || xml.Distributions.Distribution2.URI == string.Empty)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions_Distribution_URI,
                        UpdateInformationXMLException.BreakReason.Null);
            }
            // An all-whitespace URI passes the empty test above but trims to nothing, so it is
            // reported as Length before the format checks run.
            if (xml.Distributions.Distribution2.URI.TrimEnd().Length == 0)
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions_Distribution_URI,
                        UpdateInformationXMLException.BreakReason.Length);
            }
            // Downloader.URICheck checks syntax first. Only a URI that passes it reaches the
            // allowed prefix and suffix test, which fails with Value.
            if (!Downloader.URICheck(xml.Distributions.Distribution2.URI))
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions_Distribution_URI,
                        UpdateInformationXMLException.BreakReason.Format);
            }
            if (!URISecurityCheck(xml.Distributions.Distribution2.URI))
            {
                throw
                    new UpdateInformationXMLException(
                        UpdateInformationXMLException.ErrorStep.Distributions_Distribution_URI,
                        UpdateInformationXMLException.BreakReason.Value);
            }
            #endregion

            // Reached only when every check has passed; the validated XML object is handed to
            // UpdateInformation.
            return new UpdateInformation(xml);
        }

        /// <summary>
        /// ファイルフォーマットバージョンのチェック
        /// </summary>
        /// <param name="version">バージョン文字列</param>
        /// <returns>True:OK, False:NG</returns>
        private static bool FileFormatVersionCheck(string version)
        {
            // v has exactly two entries here because CheckData verified the length before calling.
            // f comes from DefaultUpdateInformation.FormatVersion, and only its first two entries
            // are used.
            var v = XMLUtility.VersionSplit(version);
            var f = DefaultUpdateInformation.FormatVersion;
            if (v[0] < 0 || v[1] < 0)
            {
                return false;
            }

            // Major is shifted into the upper 32 bits and minor is added below, so the comparison
            // orders by major and then by minor. "2.5" becomes 2 * 4294967296 + 5 = 8589934597,
            // which is greater than "1.9" at 4294967305. A non-negative int minor always fits
            // below bit 32.
            var versionL = ((long)(v[0]) << 32) + (long)(v[1]);
            var formatVersionL = ((long)(f[0]) << 32) + (long)(f[1]);
            // A file older than the supported format fails; an equal or newer one passes.
            if (versionL < formatVersionL)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// URISecutityCheck
        /// </summary>
        /// <param name="uri">URI</param>
        /// <returns>True:Safety, False:NotSafety</returns>
        private static bool URISecurityCheck(string uri)
        {
            bool ret = true;
            // Trailing whitespace is removed before matching, so trailing spaces do not stop the
            // suffix test from matching.
            var target = uri.TrimEnd();
            foreach (var start in DefaultUpdateInformation.URIStarts)
            {
                // The assignment stores each comparison in ret. The loop leaves ret true at the
                // first matching prefix, or false if the last entry did not match.
                if (ret = target.StartsWith(start))
                {
                    break;
                }
            }

            if (!ret)
            {
                return ret;
            }

            // ret is reset to false so the suffix loop starts fresh; the URI passes only if it
            // also ends with one of URIEnds.
            ret = false;
            foreach (var end in DefaultUpdateInformation.URIEnds)
            {
                if (ret = target.EndsWith(end))
                {
                    break;
                }
            }
            return ret;
        }
    }
}
