/*
 * Exception for a failed download that always records a DownloadStatus and, depending on the
 * constructor used, also the HTTP response or a 16-bit error code.
 */
using System;
using System.Net;

namespace Sony.SDScanUtility
{
    [Serializable]
    internal class DownloadException : Exception
    {
        public DownloadStatus Status { get; protected set; }
        public HttpWebResponse Response { get; protected set; }
        public UInt16 ErrorCode { get; protected set; }

        /// <summary>
        /// Leaves Response null and ErrorCode zero, and none of the constructors passes a message
        /// to the base Exception.
        /// </summary>
        public DownloadException(DownloadStatus status)
        {
            Status = status;
        }

        public DownloadException(DownloadStatus status, HttpWebResponse response)
        {
            Status = status;
            Response = response;
        }

        public DownloadException(DownloadStatus status, UInt16 code)
        {
            Status = status;
            ErrorCode = code;
        }
    }
}
