/*
 * Gives the layout CmdResultForDriveCheck reads from the signature block in its second buffer. It
 * holds a 16-byte character code at offset 0, two 8-byte life values, a 4-byte spare-block rate
 * and a 16-byte product name.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// デバイスアクセスコマンド 情報
    /// </summary>
    class ReadSDSigunatureCommandInfo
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
        /// Both life values are read with BitConverter.ToUInt64 at 0x10 and 0x18, eight bytes each,
        /// so together they fill 0x10-0x1F.
        /// </summary>
        public const int Data4OffsetLifeInformation1 = 0x10;
        public const int Data4OffsetLifeInformation2 = 0x18;
        /// <summary>
        /// The spare-block rate is a 4-byte value at 0x54-0x57.
        /// </summary>
        public const int Data4OffsetSpareBlockRate = 0x54;
        /// <summary>
        /// The product name covers 0xC0-0xCF; when all sixteen bytes are 0xFF, the decoder sets
        /// ProductName to empty.
        /// </summary>
        public const int Data4OffsetProductName = 0xc0;
        public const int Data4SizeProductName = 0x10;

        // キャラクタ文字列情報
        public const string CharacterCode = "SDZ FOR SONY V03";
    }
}
