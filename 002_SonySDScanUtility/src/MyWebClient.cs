/*
 * Extends WebClient so each request it creates gets the TimeOut value in milliseconds; zero leaves
 * the request's default timeout in place.
 */
using System;
using System.Net;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// WebClient Timeout対応版
    /// </summary>
    class MyWebClient : WebClient
    {
        private int _TimeOut;
        public int TimeOut
        {
            get { return this._TimeOut; }
            set { this._TimeOut = value; }
        }
        protected override WebRequest? GetWebRequest(Uri? uri)
        {
            var w = base.GetWebRequest(uri);
            if (this.TimeOut != 0) w!.Timeout = this.TimeOut; //TimeOut is ms
            return w;
        }

    }
}
