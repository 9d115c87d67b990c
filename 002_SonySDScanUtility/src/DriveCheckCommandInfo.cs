namespace Sony.SDScanUtility
{
    /// <summary>
    /// デバイスアクセスコマンド 共通情報
    /// </summary>
    class DriveCheckCommandInfo
    {
        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        /// <summary>対応最小主バージョンのNo </summary>
        public const ulong SupportMinVersion = 0;
        /// <summary>対応最大主バージョンのNo </summary>
        public const ulong SupportMaxVersion = 0;
        ///////////////////////////////
        // コマンド情報
        /////////////////////////////// 
        /// <summary>SDメモリカードから署名情報を取得</summary>
        public const ulong CommandIDReadSDSigunature = 1;
        /// <summary>バージョンオフセット</summary>
        public const int Data1OffsetVersion = 0;
        /// <summary>コマンドオフセット</summary>
        public const int Data1OffsetCommandID = 8;
    }
}
