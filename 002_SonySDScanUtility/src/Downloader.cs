/*
 * Wraps an asynchronous string download behind polled properties and packs failure and platform
 * details into hexadecimal codes. DownloadString starts a WebClient request and returns at once
 * with IsBusy true. The client's progress and completion events then write ProgressPercentage,
 * BytesReceived, TotalBytesToReceive, Error, Cancelled and DownloadData, and IsBusy drops to false
 * only once completion has been handled. Callers therefore poll IsBusy, may call Cancel to end a
 * request early, and read the results afterwards. UpdateStatus and CommonLib turn a status, a
 * detail value and the operating system version into the two eight-digit parts of a report string,
 * and UpdateInformationXMLException packs a parse failure's step and reason into one code.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;


#nullable enable

namespace Sony.SDScanUtility
{
    #region Downloader
    /*********************************************/
    /********WebClient for DownloadString*********/
    public class Downloader : IDisposable
    {
        /// <summary>
        /// Sent as the User-Agent header on every request made by this class.
        /// </summary>
        const string WebClientHeaders = "SDScanUtility";
        /// <summary>
        /// Replaced on each DownloadStringCore call, which disposes the previous one; Cancel and
        /// Dispose act only on the most recent client.
        /// </summary>
        private MyWebClient? DownloadClient;

        /// <summary>
        /// DownloadString sets this to true before each start attempt. It goes back to false when
        /// the completion handler runs or when the final start attempt fails, and callers wait on
        /// it.
        /// </summary>
        private bool _isBusy;
        private int m_progressPercentage;
        private long m_totalBytesToReceive;
        private long _BytesReceived;
        private Exception? _Error = null;
        private bool _Cancelled;
        private string? _DownloadData;
        /// <summary>
        /// FirstChanged and FirstCompleted are set once and never reset. Only the first progress
        /// event and the first completion in this instance's whole lifetime are traced.
        /// </summary>
        private bool FirstChanged;
        private bool FirstCompleted;

        #region Properties
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            protected set
            {
                _isBusy = value;
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return m_progressPercentage;
            }

            protected set
            {
                // Interlocked.Exchange stores the value in one atomic step. The same pattern is
                // used for the 64-bit counters and Error, which the client's event handlers write.
                System.Threading.Interlocked.Exchange(ref m_progressPercentage, value);
            }
        }

        public long TotalBytesToReceive
        {
            get
            {
                return m_totalBytesToReceive;
            }

            protected set
            {
                System.Threading.Interlocked.Exchange(ref m_totalBytesToReceive, value);
            }
        }

        public long BytesReceived
        {
            get
            {
                return _BytesReceived;
            }

            protected set
            {
                System.Threading.Interlocked.Exchange(ref _BytesReceived, value);
            }
        }

        public Exception? Error
        {
            get
            {
                return _Error;
            }

            protected set
            {
                System.Threading.Interlocked.Exchange(ref _Error, value);
            }
        }

        public bool Cancelled
        {
            get
            {
                return _Cancelled;
            }

            protected set
            {
                _Cancelled = value;
            }
        }
        public string? DownloadData
        {
            get
            {
                return _DownloadData;
            }

            protected set
            {
                _DownloadData = value;
            }
        }
        #endregion
        /// <summary>
        /// <para>Network接続状態を取得</para>
        /// <para>Get the value indicating whether is connected to a network.</para>
        /// </summary>
        /// <returns>bool IsAvailable</returns>
        public bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// DownloadStringを呼び出します。
        /// </summary>
        /// <param name="uri">FTP or http or https</param>
        /// <param name="timeout">Timeout(ms)</param>
        /// <param name="retry">Retry Max</param>
        /// <returns></returns>
        /// <exception cref="DownloadException">DownloadException</exception>
        public void DownloadString(string uri, int timeout, int retry)
        {
            // Retries only cover failures while starting the request, because DownloadStringCore
            // returns as soon as the asynchronous download has begun. With retry 3, the third
            // failed start rethrows its exception; with retry 0 or less, the first failure is
            // rethrown.
            int count = 0;
            do
            {
                IsBusy = true;
                try
                {
                    this.DownloadStringCore(uri, timeout);
                }
                catch (Exception ex)
                {
                    TraceLib.Error(ex);
                    count++;
                    if (count >= retry)
                    {
                        IsBusy = false;
                        throw;
                    }
                    continue;
                }
                // A successful start leaves IsBusy true, and the completion handler clears it
                // later.
                break;
            } while (count < retry);
            // This function return from BackgrounddownloadCompleted.
        }

        private void DownloadStringCore(string uri, int timeout)
        {
            /* HTTP */
            Uri? uri1 = null;
            try
            {
                // Parse failures become distinct DownloadException statuses: a null string gives
                // UriNull, a malformed or relative string gives UriFormat, and anything else gives
                // UriUnknown.
                uri1 = new Uri(uri);
            }
            catch (ArgumentNullException ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.UriNull);
            }
            catch (UriFormatException ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.UriFormat);
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.UriUnknown);
            }

            try
            {
                // Either branch sets TLS 1.2 through ServicePointManager, a process-wide setting
                // that also applies to later requests made through the same API.
                if ((Environment.OSVersion.Version.Major <= 6) && (Environment.OSVersion.Version.Minor < 2))
                {//[WIN7 or WIN8 or WIN8.1]
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                else
                {//WIN10～
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                //IEのプロキシサーバー関連のレジストリ情報がIVDR-SではHKLMになっているため、TLS1.2等のバイナリ値（数値に変換されていない16進数表記の値）が無視されてしまうのを解消するため、
                //コード側でプロトコルを固定化する。


                DownloadClient?.Dispose();
                // The new client uses the system proxy with the current user's default
                // credentials, and takes the timeout given to DownloadString in milliseconds.
                DownloadClient = new MyWebClient();
                DownloadClient.Proxy = WebRequest.GetSystemWebProxy();
                DownloadClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
                DownloadClient.TimeOut = timeout;
                DownloadClient.Headers.Add(HttpRequestHeader.UserAgent, WebClientHeaders);

                // イベントハンドラを追加
                DownloadClient.DownloadProgressChanged += new
DownloadProgressChangedEventHandler(downloadClient_DownloadProgressChanged);
                // Handlers are attached before DownloadStringAsync, so no progress or completion
                // event can be raised without them.
                DownloadClient.DownloadStringCompleted += new
DownloadStringCompletedEventHandler(downloadClient_DownloadStringCompleted);

                // 非同期にWebリソースをダウンロード
                TraceLib.Debug("DownloadStringAsync start");
                DownloadClient.DownloadStringAsync(uri1);
                TraceLib.Debug("DownloadStringAsync started");
            }
            catch (ArgumentNullException ex)
            {
                TraceLib.Error(ex);
                // Failures while setting up or starting the client map to PreDownload statuses,
                // which are distinct from the Download statuses produced later from the completion
                // result.
                throw new DownloadException(DownloadStatus.PreDownloadNull);
            }
            catch (WebException ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.PreDownloadWebException, (HttpWebResponse)ex.Response); //Response is HttpWebResponse? It cause null if Status is not ProtocolError.
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
                throw new DownloadException(DownloadStatus.PreDownloadUnknown);
            }
        }

        public void Cancel()
        {
            // CancelAsync makes WebClient finish with Cancelled set, so the completion handler
            // still runs and clears IsBusy. With no client yet, this does nothing.
            if (DownloadClient != null) DownloadClient.CancelAsync();
        }

        private void downloadClient_DownloadProgressChanged(object sender,
 DownloadProgressChangedEventArgs e)
        {
            // ダウンロードの進行状況を出力
            if (FirstChanged == false)
            {
                FirstChanged = true;
                TraceLib.Debug(string.Format("FirstChanged:{0}    downloaded {1} of {2} bytes. {3} % complete...",
                    (string)e.UserState,
                    e.BytesReceived,
                    e.TotalBytesToReceive,
                    e.ProgressPercentage));
            }
            // Copied on every progress event for callers that poll from elsewhere.
            // TotalBytesToReceive is -1 while the server has not sent a length.
            this.ProgressPercentage = e.ProgressPercentage;
            this.TotalBytesToReceive = e.TotalBytesToReceive;
            this.BytesReceived = e.BytesReceived;
        }

        private void downloadClient_DownloadStringCompleted(object sender,
DownloadStringCompletedEventArgs e)
        {
            // ダウンロードの完了。結果を出力。
            if (FirstCompleted == false)
            {
                FirstCompleted = true;
                TraceLib.Debug("Completed");
            }
            this.AsyncCompletedEventMsgPrint(e);
            // Cancelled and Error are recorded every time, but DownloadData is replaced only on a
            // clean finish. After a failure it keeps whatever an earlier download of this instance
            // stored.
            this.Cancelled = e.Cancelled;
            this.Error = e.Error;
            if (false == e.Cancelled && e.Error == null)
            {
                this.DownloadData = e.Result;
            }
            // Cleared last so that a caller seeing IsBusy false finds Cancelled, Error and
            // DownloadData already set.
            this.IsBusy = false; // This method must be closed from callee in order to bussy condition is end timing of all process by callee
        }

        private void AsyncCompletedEventMsgPrint(AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    _ = e.Error.InnerException;
                    return;
                }
                if (e.Cancelled)
                {
                    return;
                }
            }
            catch
            {
                throw;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            try
            {
                // Only the current client is disposed, and errors are swallowed. The Downloader
                // stays usable because the next DownloadString call builds a new client.
                DownloadClient?.Dispose();
            }
            catch
            {
            }
        }
        #endregion


        /// <summary>
        /// 指定されたURIが使用可能か否か
        /// </summary>
        /// <param name="uri">URI</param>
        /// <returns></returns>
        public static bool URICheck(string uri)
        {
            bool ret = false;
            try
            {
                // Only parsing is checked: any string Uri accepts yields true, whatever its
                // scheme, while null or a relative string is logged and yields false.
                new Uri(uri);
                ret = true;
            }
            catch (Exception ex)
            {
                TraceLib.Error(ex);
            }
            return ret;
        }
    }
    #endregion

    #region UpdateStatus
    public class UpdateStatus
    {
        /// <summary>
        /// ダウンロードやXML検査等のステータス
        /// </summary>
        public DownloadStatus Status { get; set; }
        /// <summary>
        /// アップデートチェック中に起きた詳細エラー： XMLバージョン非対応、WEBサーバの応答等
        /// </summary>
        public ushort StatusDetail { get; set; }

        public UpdateStatus() : base()
        {
            this.Status = DownloadStatus.None;
            this.StatusDetail = 0;
        }

        public override string ToString()
        {
            // Two eight-digit hex codes joined by a dash. For example, status 3 with detail 404 on
            // OS 10.0 without a service pack gives 00030194-000A0000.
            return GetAuthInfoCode().ToString("X8") + "-" + CommonLib.GetOsInfoCode().ToString("X8");
        }
        public UInt32 GetAuthInfoCode()
        {
            // The low byte of Status goes to bits 16–23. The two masked halves of StatusDetail add
            // back to its whole 16-bit value in bits 0–15, so the code is status shifted left 16
            // plus detail.
            return unchecked((((UInt32)this.Status & 0x000000ff) << 16) + (
    this.StatusDetail & 0x0000ff00u) + (this.StatusDetail & 0x000000ffu));
        }
    }
    #endregion

    internal class CommonLib
    {
        /// <summary>
        /// OSの主バージョン（1byte）、OSの副バージョン（1byte）、OSのサービスパック番号（1byte）を格納したuintを返却
        /// バージョン7.10.2200.0とサービスパック2であれば0x00070A02を返却する
        /// </summary>
        /// <returns>uint</returns>
        public static UInt32 GetOsInfoCode()
        {
            Version version = Environment.OSVersion.Version;
            // Packs major, minor and service pack into one byte each. For example, 6.1 with
            // Service Pack 1 gives 0x00060101, and an unrecognised service pack (255) shows as FF
            // in the low byte.
            return (UInt32)unchecked(((version.Major & 0xff) << 16) +
                ((version.Minor & 0xff) << 8) + (GetOSServicePack() & 0xff));
        }

        /// <summary>
        /// OSのサービスパックを以下のルールで出力
        /// <para>サービスパックがない（あるいはSP0） : 0</para>
		/// <para>SPあり : 数値化したサービスパック</para>
		/// <para>SPのインストールの有無がわからない : 255 (UNKNOW)</para>
        /// </summary>
        /// <returns></returns>
        public static UInt32 GetOSServicePack()
        {
            // Starts at 255 and keeps it for any text other than empty or exactly "Service Pack "
            // followed by 1 to 254. So "Service Pack 1a" stays 255.
            UInt32 ret = (UInt32)unchecked(255);

            if (Environment.OSVersion.ServicePack == "")
            {
                ret = 0;
            }
            else
            {
                for (UInt32 i = 1; i < 255; i++)
                {
                    if (Environment.OSVersion.ServicePack == "Service Pack " + i.ToString())
                    {
                        ret = i;
                        break;
                    }
                }
            }

            return ret;
        }

    }



    #region Local Exception
    /// <summary>
    /// 調査用
    /// UpdateInformationXML.xmlが不完全なものとして返ってきた場合
    /// </summary>
    [Serializable]
    public class XMLBreakException : System.Exception
    {
        public XMLBreakException() { }
        public XMLBreakException(string message) : base(message) { }
    }
    /// <summary>
    /// DownloadDataを解析して、Update_configuration.xmlに渡す際のXML解析時の例外
    /// </summary>
    [Serializable]
    public class UpdateConfigurationXMLException : System.Exception
    {
        public UpdateConfigurationXMLException(string message) : base(message) { }
    }
    /// <summary>
    /// DownloadDataを解析して、UpdateInformation.xmlに渡す際のXML解析時の例外
    /// </summary>
    [Serializable]
    public class UpdateInformationXMLException : System.Exception
    {
        /// <summary>
        /// エラー発生箇所
        /// </summary>
        public enum ErrorStep
        {
            Deserialize, //XMLシリアライズ実行中に発生
            Version, //XMLバージョンチェック中に発生
            LastUpdate, //アップデート配信情報チェック中に発生
            AppInfo, //アプリ情報解析中に発生
            AppInfo_Ver, //最新バージョン情報解析中に発生
            AppInfo_Ver_Value, //最新バージョン-番号テキスト部
            AppInfo_Ver_ReleaseDate,//最新バージョン-リリース日テキスト部
            Distributions, //アップデート実体取得情報解析中に発生
            Distributions_Distribution, //アップデート実体URI取得中に発生
            Distributions_Distribution_URI //アップデート実体URIテキスト部
        }
        /// <summary>
        /// エラーの原因
        /// </summary>
        public enum BreakReason
        {
            Null, //内容がNull
            Length, //内容を一部でも含まない
            Format, //要求されるフォーマットが異なる
            Value, //要求値を越えている
            Deserialize, //XMLデシリアライズに失敗、URIチェックに失敗等の種別
            Unknown, //XMLデシリアライズに失敗、URIチェックに失敗等の種別
            Unmatch, //http(s)から始まっているが、指定外のアドレスを記載している場合
        }
        public ErrorStep Step { get; set; }
        public BreakReason Reason { get; set; }

        public UpdateInformationXMLException(ErrorStep step, BreakReason reason)
        {
            this.Step = step;
            this.Reason = reason;
        }

        public ushort ErrorCode
        {
            get
            {
                // Step fills the high byte and Reason the low byte, with enum members counted from
                // 0 in declaration order. For example, Version with Format gives 0x0102, which is
                // 258.
                return (ushort)((((int)this.Step & 0xff) << 8) + ((int)this.Reason & 0xff));
            }

        }
    }
    #endregion
}
