/*
 * Lists the result codes a download attempt can report, from None through URI, pre-download,
 * download, analysis, size, cancel and timeout cases to Unknown.
 */
namespace Sony.SDScanUtility
{
    public enum DownloadStatus
    {
        None,
        NotConnect,
        UriNull,
        UriFormat,
        UriUnknown,
        PreDownloadNull,
        PreDownloadWebException,
        PreDownloadUnknown,
        Download1,
        Download2,
        DownloadWebException,
        DataAnalysis,
        DataAnalysisUnknown,
        DataSizeOver,
        Cancel,
        TimeOut,
        Unknown
    }
}
