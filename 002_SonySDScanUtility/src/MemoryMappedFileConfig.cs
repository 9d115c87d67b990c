using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// メモリマップドファイル設定情報
    /// </summary>
    class MemoryMappedFileConfig
    {
        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        /// <summary>データエリアサイズ</summary>
        public const int DataAreaSize = 0x1000;
        /// <summary>データエリア1のサイズ</summary>
        public const int DataArea1Size = 0x1000;
        /// <summary>データエリア2のサイズ</summary>
        public const int DataArea2Size = 0x1000;
        /// <summary>データエリア3のサイズ</summary>
        public const int DataArea3Size = 0x1000;
        /// <summary>データエリア4のサイズ</summary>
        public const int DataArea4Size = 0x1000;
        /// <summary>データエリア5のサイズ</summary>
        public const int DataArea5Size = 0x1000;

        ///////////////////////////////
        // データエリア全体のサイズ
        /////////////////////////////// 
        /// <summary>データエリア全体</summary>
        public const int DataAreaTotalSize = 0x5000;

        ///////////////////////////////
        // データエリアのオフセット
        /////////////////////////////// 
        /// <summary>データエリア1 オフセット</summary>
        public const int DataArea1Offset = 0x0000;
        /// <summary>データエリア2 オフセット</summary>
        public const int DataArea2Offset = 0x1000;
        /// <summary>データエリア3 オフセット</summary>
        public const int DataArea3Offset = 0x2000;
        /// <summary>データエリア4 オフセット</summary>
        public const int DataArea4Offset = 0x3000;
        /// <summary>データエリア5 オフセット</summary>
        public const int DataArea5Offset = 0x4000;
    }
}
