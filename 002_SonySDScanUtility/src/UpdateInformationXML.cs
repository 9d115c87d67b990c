/*
 * XmlSerializer mapping of the downloaded information file: the root element InformationFile
 * carries Version and LastUpdate attributes, and the children AppInfo/Ver and
 * Distributions/Distribution2 carry Value, ReleaseDate and URI attributes.
 */
using System.Xml.Serialization;



#nullable enable


namespace Sony.SDScanUtility
{
    #region UpdateInformationXML(アップデートチェック先から送られてくる情報　定義ファイル)
    /// <summary>
    /// UpdateInformationXMLのルート要素
    /// </summary>
    [XmlRoot("InformationFile")]
    public class UpdateInformationXML
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("LastUpdate")]
        public string LastUpdate { get; set; }

        public UpdateInformationXMLAppInfo AppInfo { get; set; }

        public UpdateInformationXMLDistributions Distributions { get; set; }
    }

    public class UpdateInformationXMLAppInfo
    {
        public UpdateInformationXMLVer Ver { get; set; }
    }

    public class UpdateInformationXMLVer
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("ReleaseDate")]
        public string ReleaseDate { get; set; }
    }

    public class UpdateInformationXMLDistributions
    {
        /// <summary>
        /// With no XmlElement attribute, the serializer expects a child element literally named
        /// Distribution2, just as other unattributed properties map to elements of their own name.
        /// </summary>
        public UpdateInformationXMLDistribution Distribution2 { get; set; }
    }

    public class UpdateInformationXMLDistribution
    {
        [XmlAttribute("URI")]
        public string URI { get; set; }
    }
    #endregion
}
