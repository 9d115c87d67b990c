/*
 * Describes how the shared mapped file is divided. DataAreaList holds five areas of 0x1000 bytes
 * each, at offsets 0x0000 through 0x4000. The first two are labelled command areas and the last
 * three result areas, so together they span DataAreaTotalSize, 0x5000. ResultAreaIndex, 2, points
 * at the first result area. DataArea is a plain pair of size and offset.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// メモリマップトファイル情報
    /// </summary>
    class MemoryMappedFileInfo
    {
        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        /// <summary>結果情報エリアNo</summary>
        public const int ResultAreaIndex = 2;
        /// <summary>対応していない値 (255)</summary>
        public const int NotSupportValue = 255;

        //---------------------------------------------------
        // 変数
        //---------------------------------------------------
        // なし

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MemoryMappedFileInfo()
        {

        }

        // ●データエリア格納テーブル
        public static readonly DataArea[] DataAreaList = 
            {
                // 0 CommandArea1
                new DataArea(MemoryMappedFileConfig.DataArea1Size, MemoryMappedFileConfig.DataArea1Offset),
                // 1 CommandArea2
                new DataArea(MemoryMappedFileConfig.DataArea2Size, MemoryMappedFileConfig.DataArea2Offset),
                // 2 ResultArea1
                new DataArea(MemoryMappedFileConfig.DataArea3Size, MemoryMappedFileConfig.DataArea3Offset),
                // 3 ResultArea2
                new DataArea(MemoryMappedFileConfig.DataArea4Size, MemoryMappedFileConfig.DataArea4Offset),
                // 4 ResultArea3
                new DataArea(MemoryMappedFileConfig.DataArea5Size, MemoryMappedFileConfig.DataArea5Offset)
            };

        //---------------------------------------------------
        // データエリア格納テーブル
        //---------------------------------------------------
        public struct DataArea
        {
            /// <summary>
            /// Byte length of the area; every entry in DataAreaList uses 0x1000.
            /// </summary>
            public int Size;
            /// <summary>
            /// Start of the area from the beginning of the mapping; entry n sits at n * 0x1000,
            /// e.g. index 3 at 0x3000.
            /// </summary>
            public int Offset;

            /// <summary>
            /// コンストラクター
            /// </summary>
            /// <param name="size">エリアサイズ</param>
            /// <param name="offset">オフセット</param>
            /// <returns>なし</returns>
            public DataArea(int size, int offset)
            {
                Size = size;
                Offset = offset;
            }

        };
    }
}
