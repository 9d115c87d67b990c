/*
 * Holds the byte positions ServiceIF.CmdResultForNvme uses to read the NVMe reply: single bytes
 * from the third result buffer and a fixed-width product name from the second.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// デバイスアクセスコマンド 情報
    /// </summary>
    class ReadNVMeCommandInfo
    {
        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        ///////////////////////////////
        // コマンド情報
        /////////////////////////////// 
        /// <summary>SDメモリカードから署名情報を取得</summary>
        public const int CommandIDReadSDSignature = 0x01;

        ///////////////////////////////
        // シグネチャ取得の結果情報
        /////////////////////////////// 
        /// <summary>サイズ</summary>
        public const int ResultCodeSize = 0x01;
        /// <summary>シグネチャ文字列情報 サイズ</summary>
        public const int LengthSignatureData = 0x50;
        /// <summary>キャラクタ文字列情報 サイズ</summary>
        public const int LengthCharacterCode = 0x10;

        ///////////////////////////////
        // シグネチャ取得の結果オフセット
        /////////////////////////////// 
        public const int Data3OffsetResult = 0x00;
        public const int Data3OffsetCode = 0x08;

        ///////////////////////////////
        // シグネチャ取得の結果オフセット詳細 シグネチャ情報領域内
        /////////////////////////////// 
        public const int Data4OffsetCharacterCode = 0x00;
        /// <summary>
        /// Each Data5 offset selects one byte of buffer3, so any value read through it is in the
        /// range 0-255.
        /// </summary>
        public const int Data5OffsetLifeInformation1 = 0x4;
        public const int Data5OffsetLifeInformation2 = 0x3;
        public const int Data5OffsetSpareBlockRate = 0x5;
        /// <summary>
        /// The product name spans 0x18 through 0x3F of buffer2 (0x18 + 0x28 = 0x40), with trailing
        /// NULs removed after decoding.
        /// </summary>
        public const int Data4OffsetProductName = 0x18;
        public const int Data4SizeProductName = 0x28;

        public const string CharacterCode = "SDZ FOR SONY V03";
    }
}
