/*
 * Defines the result object a caller passes to ServiceIF: the service's error reason and Win32
 * code, plus an optional struct of card values. The constructor starts Status at
 * ErrorReason.Unknown, so a result no callback has written does not read as Success. The struct
 * constructor copies one signature string into both signature fields.
 */
using System;

namespace Sony.SDScanUtility
{
    // 呼び元との取得情報(値）としてはenum
    // ドライブチェック処理の中でテーブルを用意して該当するエラーをEnum値で返す事で、管理を楽にする

    /// <summary>
    /// メディア情報のデータ構造
    /// </summary>
    public class MediaInformationData
    {
        /// <summary>実行結果</summary>
        public ErrorReason Status;

        /// <summary>
        /// Taken from the low 32 bits of the second 8-byte value in the service's first result
        /// buffer.
        /// </summary>
        public uint Win32Error;

        /// <summary>
        /// Null until a ServiceIF result callback runs; on failure the callbacks set it to a zeroed
        /// struct rather than leaving it null.
        /// </summary>
        public SFGSpecificValues? Data;

        //無線LANメディアのステータス・・・暫定。
        public bool IsExist;

        /// <summary>キャンセル要求</summary>
        public bool IsCancel;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MediaInformationData()
        {
            //初期状態	…………	(0)	…	SDscanユーティリティー専用情報取得失敗
            Status = ErrorReason.Unknown;
            //初期状態	…………	0
            Win32Error = 0;
            //無線LAN
            IsExist = true;
            //キャンセル
            IsCancel = false;
        }

        
    }

    /// <summary>
    /// SFG固有情報値
    /// </summary>
    public struct SFGSpecificValues
    {
        /// <summary>取得したシグネチャ情報(ASCII形式):メディアチェックの結果判定に使用する</summary>
        public String SignatureData;

        /// <summary>取得したシグネチャ情報データ(ASCII形式):メディアチェックの結果判定に使用する</summary>
        public String SignatureDataForDebug;

        /// <summary>ライフ情報 1　1～100[%]</summary>
        public UInt64 LifeInformation1;

        /// <summary>ライフ情報 2(Byte単位) 最初のAllocate時には0xFFFFFFFFFFFFFFFFで初期化される </summary>
        public UInt64 LifeInformation2;

        /// <summary>交替ブロック率 1～100[%]</summary>
        public UInt32 SpareBlockRate;

        /// <summary>モデル名 ※Vista 非対応（English のみ） </summary>
        public String ProductName;

        /// <summary>カード製造社情報 </summary>
        public UInt16 SubsystemVendorID;

        //コンストラクタ
        public SFGSpecificValues(String signatureData = "", UInt64 lifeInformation1 = 0, UInt64 lifeInformation2 = 0, uint spareBlockRate = 0, String productName = "")
        {
            SignatureData = signatureData;
            // Both signature fields start equal; ServiceIF later clears SignatureData alone when
            // the media check fails.
            SignatureDataForDebug = signatureData;
            LifeInformation1 = lifeInformation1;
            LifeInformation2 = lifeInformation2;
            SpareBlockRate = spareBlockRate;
            ProductName = productName;
            // Not a constructor parameter; only the NVMe result path sets it.
            SubsystemVendorID = 0;
        }
    };
}
