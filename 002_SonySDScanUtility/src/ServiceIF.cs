/*
 * Client-side singleton that asks the helper service to examine one drive and turns the reply into
 * a MediaInformationData. Each public Get method hands the base class's SendCmdCore three things:
 * a command number derived from the drive letter, a builder that returns a zeroed 4096-byte
 * request with a 4-byte command ID at offset 8, and a result callback that receives three byte
 * buffers. Every callback reads Status and Win32Error from the first 16 bytes of buffer1 and also
 * keeps Win32Error on this shared instance. It fills Data with an all-zero struct unless Status is
 * Success.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;

using System.IO.MemoryMappedFiles;

using System.Linq;
using System.Text;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// サービス側 I/F
    /// </summary>
    public class ServiceIF : ServiceIFBase
    {
        /// <summary>
        /// ステータス
        /// </summary>
        public enum CmdStatus : int
        {
            /// <summary>
            /// Each member except Unknown has a same-named ErrorReason that ErrorReasonToCmdStatus
            /// maps to it; numbering starts at 1, so a status of 0 matches no member.
            /// </summary>
            OK = 1,
            CreateFileV = 2,
            CreateFileP = 3,
            CloseHandleV = 4,
            CloseHandleP = 5,
            DeviceIoControl_FSCTL_LOCK_VOLUME_V = 6,
            DeviceIoControl_FSCTL_UNLOCK_VOLUME_V = 7,
            DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_1 = 8,
            DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_2 = 9,
            ReadFile = 10,
            WriteFile = 11,
            SetFilePointerEx = 12,
            GetVolumeNameForVolumeMountPoint = 13,
            DeviceNumberUnmatch = 14,   //ドライブレターに対してのデバイス番号でない（InnoDepth、USBホストスロットコントローラ経由などでUA-SSDではない）
            Unknown = 255
        };


        //---------------------------------------------------
        // 定数
        //---------------------------------------------------
        /// <summary>ドライブチェックのコマンドNo 基準値</summary>
        private const int CmdNo_DriveCheck = 128;
        /// <summary>Win32 ERROR_NOT_READY: the service passes it on from a read of a reader with no card</summary>
        public const uint ERROR_NOT_READY = 21;
        //---------------------------------------------------
        // 変数
        //---------------------------------------------------
        /// <summary>ステータス</summary>
        public string SignatureData { private set; get; }

        /// <summary>
        /// Last Win32 code written by any result callback; since there is one shared instance, each
        /// reply overwrites it for every caller.
        /// </summary>
        public UInt32 Win32Error { private set; get; }

        /// <summary>
        /// Wraps the drive string into the single object argument that each Get method passes next
        /// to its request builder.
        /// </summary>
        private struct DriveCheckCommandParam1
        {
            public String Drive;
            public DriveCheckCommandParam1( String drive )
            {
                Drive = drive;
            }
        };

        /// <summary>
        /// コンストラクタ（プライベート）
        /// </summary>
        /// <returns>なし</returns>
        private ServiceIF() : base()
        {
        }

        /// <summary>
        /// Built by the static field initializer; with the constructor private, Instance always
        /// returns this one object.
        /// </summary>
        private static ServiceIF _Instance = new ServiceIF();
        public static ServiceIF Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// サービス側に、ドライブに対応する情報取得のリクエスト（non lock、non block）
        /// </summary>
        /// <param name="drive">SDメモリカードドライブ（例：[D:]）</param>
        /// <param name="result">結果</param>
        /// <param name="waitSecParam">待ち時間[s]</param>
        /// <param name="cancelCheck">キャンセル判定用Delegate</param>
        /// <param name="cancelParam">cancelCheckに渡すパラメータ</param>
        /// <returns>処理の送信ステータス</returns>
        public SendCmdStutus GetMediaInformation(String drive, MediaInformationData result, uint waitSecParam, Action<object> cancelCheck = null, object cancelParam = null)
        {
            // Arguments follow SendCmdCore's parameter order: the request builder and its
            // argument, no write-completion handler, the result decoder with the caller's result
            // object it fills, then the cancel callback and its argument as given.
            return SendCmdCore(
                CnvDriveNumber(drive),		// コマンドNo
                waitSecParam,             // 待ち時間
                CreateDataForDriveCheck1,	// コマンドO作成デリゲート
                new DriveCheckCommandParam1( drive ),	// コマンドデリゲートパラメータ
                null,                     // Write完了処理デリゲート
                null,                     // Write完了処理デリゲートパラメータ
                CmdResultForDriveCheck,	// 結果受信後の処理デリゲート
                result,						// 結果受信後の処理デリゲートパラメータ
                cancelCheck,
                cancelParam);
        }

        public SendCmdStutus GetNVMeInformation(String drive, MediaInformationData result, uint waitSecParam, Action<object> cancelCheck = null, object cancelParam = null)
        {
            // Same request shape as GetMediaInformation; only the command ID the builder writes
            // and the decoder differ.
            return SendCmdCore(
                CnvDriveNumber(drive),      // コマンドNo
                waitSecParam,             // 待ち時間
                CreateDataForNvme,	// コマンドO作成デリゲート
                new DriveCheckCommandParam1(drive), // コマンドデリゲートパラメータ
                null,                     // Write完了処理デリゲート
                null,                     // Write完了処理デリゲートパラメータ
                CmdResultForNvme,	// 結果受信後の処理デリゲート
                result,						// 結果受信後の処理デリゲートパラメータ
                cancelCheck,
                cancelParam);
        }

        /// <summary>
        /// ScsiInquiry 取得
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="result"></param>
        /// <param name="waitSecParam"></param>
        /// <param name="cancelCheck"></param>
        /// <param name="cancelParam"></param>
        /// <returns></returns>
        public SendCmdStutus GetScsiInquiry(String drive, MediaInformationData result, uint waitSecParam, Action<object> cancelCheck = null, object cancelParam = null)
        {
            // Same shape again, with the SCSI check type as the command ID and
            // CmdResultForScsiInquiry as the decoder.
            return SendCmdCore(
                CnvDriveNumber(drive),      // コマンドNo
                waitSecParam,             // 待ち時間
                CreateDataForScsiInquiry,	// コマンドO作成デリゲート
                new DriveCheckCommandParam1(drive), // コマンドデリゲートパラメータ
                null,                     // Write完了処理デリゲート
                null,                     // Write完了処理デリゲートパラメータ
                CmdResultForScsiInquiry,	// 結果受信後の処理デリゲート
                result,						// 結果受信後の処理デリゲートパラメータ
                cancelCheck,
                cancelParam);
        }

        /// <summary>コマンドNo:ドライブチェック時のドライブレター表記[A:]～[Z:]を−1した値を返す</summary>
        /// <param name="name">ドライブレター表記[A:]～[Z:]</param>
        /// <returns>ドライブレター表記[A:]～[Z:]を−1した値を返す</returns>
        protected int CnvDriveNumber(String name)
        {
            // Adds the letter's 1-based alphabet position to 128: "D:" gives 128 + ('D' - 'A' + 1)
            // = 132, "A:" gives 129 and "Z:" gives 154. Only the first character is read, so "D:\"
            // and "D" map the same, and an empty string throws IndexOutOfRangeException.
            return CmdNo_DriveCheck + ((int)name[0] - 'A' + 1);
        }
        /// <summary>
        /// ErrorReason からCmdStatus への変換
        /// </summary>
        /// <param name="reason">ErrorReason</param>
        /// <returns>コマンドステータス</returns>
        private CmdStatus ErrorReasonToCmdStatus( ErrorReason reason )
        {
            // Matches by member name; any ErrorReason not listed, Unknown included, falls through
            // to CmdStatus.Unknown, which is 255.
            switch( reason )
            {
                case ErrorReason.Success: return CmdStatus.OK;
                case ErrorReason.CreateFileV: return CmdStatus.CreateFileV;
                case ErrorReason.CreateFileP: return CmdStatus.CreateFileP;
                case ErrorReason.CloseHandleV: return CmdStatus.CloseHandleV;
                case ErrorReason.CloseHandleP: return CmdStatus.CloseHandleP;
                case ErrorReason.DeviceIoControl_FSCTL_LOCK_VOLUME_V: return CmdStatus.DeviceIoControl_FSCTL_LOCK_VOLUME_V;
                case ErrorReason.DeviceIoControl_FSCTL_UNLOCK_VOLUME_V: return CmdStatus.DeviceIoControl_FSCTL_UNLOCK_VOLUME_V;
                case ErrorReason.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_1: return CmdStatus.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_1;
                case ErrorReason.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_2: return CmdStatus.DeviceIoControl_IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS_2;
                case ErrorReason.ReadFile: return CmdStatus.ReadFile;
                case ErrorReason.WriteFile: return CmdStatus.WriteFile;
                case ErrorReason.SetFilePointerEx: return CmdStatus.SetFilePointerEx;
                case ErrorReason.GetVolumeNameForVolumeMountPoint: return CmdStatus.GetVolumeNameForVolumeMountPoint;
                case ErrorReason.DeviceNumberUnmatch: return CmdStatus.DeviceNumberUnmatch;
            }
            return CmdStatus.Unknown;
        }

        /// <summary>
        /// The rest of the request stays zero, so bytes 0-7, the version slot at
        /// Data1OffsetVersion, hold 0. That is both the minimum and the maximum version
        /// DriveCheckCommandInfo supports.
        /// </summary>
        private byte[] CreateDataForDriveCheck1(object o)
        {
            // 送信データ作成
            // 送信データは4096バイトとする
            byte[] cmd_buffer = new byte[MemoryMappedFileConfig.DataArea1Size];

            //コマンドをコピー
            byte[] Id = BitConverter.GetBytes(ReadSDSigunatureCommandInfo.CommandIDReadSDSignature);
            // CommandIDReadSDSignature is an int, so GetBytes yields 4 bytes in machine order and
            // bytes 8-11 receive ID 1; the rest of the 8-byte slot stays 0.
            Array.Copy(Id, 0, cmd_buffer, DriveCheckCommandInfo.Data1OffsetCommandID, Id.Length);
            
            return cmd_buffer;
        }

        /// <summary>
        /// Same layout as CreateDataForDriveCheck1, but the ID is the NVMe DriveCheckType value
        /// cast to UInt32, still 4 bytes at offset 8.
        /// </summary>
        private byte[] CreateDataForNvme(object o)
        {
            // 送信データ作成
            // 送信データは4096バイトとする
            byte[] cmd_buffer = new byte[MemoryMappedFileConfig.DataArea1Size];

            //コマンドをコピー
            byte[] Id = BitConverter.GetBytes((UInt32)DriveCheckInfo.CommandInfo.DriveCheckType.NVMe);
            Array.Copy(Id, 0, cmd_buffer, DriveCheckCommandInfo.Data1OffsetCommandID, Id.Length);

            return cmd_buffer;
        }

        /// <summary>
        /// Same layout, with the SCSI DriveCheckType value as the 4-byte ID.
        /// </summary>
        private byte[] CreateDataForScsiInquiry(object o)
        {
            // 送信データ作成
            // 送信データは4096バイトとする
            byte[] cmd_buffer = new byte[MemoryMappedFileConfig.DataArea1Size];

            //コマンドをコピー
            byte[] Id = BitConverter.GetBytes((UInt32)DriveCheckInfo.CommandInfo.DriveCheckType.SCSI);
            Array.Copy(Id, 0, cmd_buffer, DriveCheckCommandInfo.Data1OffsetCommandID, Id.Length);

            return cmd_buffer;
        }

        /// <summary>
        /// メディア情報取得でのコマンド実行結果表
        /// </summary>
        /// <param name="buffer">結果表データ取得領域</param>
        /// <param name="o1">コマンド識別子</param>
        private void CmdResultForDriveCheck(byte[] buffer1, byte[] buffer2, byte[] buffer3, object o1)
        {
            // [0]～ の 8btye
            ((MediaInformationData)o1).Status = (ErrorReason)BitConverter.ToUInt64(buffer1, 0);// バイト単位
            // [8]から 8btye
            ((MediaInformationData)o1).Win32Error = (uint)BitConverter.ToUInt64(buffer1, 8);// バイト単位
            // API側に反映／次回の参照に使用するため
            Win32Error = ((MediaInformationData)o1).Win32Error;

            // A struct created with new and no arguments gets the zeroed default, not the
            // optional-parameter constructor, so its strings start null and its numbers 0.
            SFGSpecificValues dataSFG = new SFGSpecificValues();

            // エラーの場合は空で返す
            if ((((MediaInformationData)o1).Status != ErrorReason.Success))
            {
                ((MediaInformationData)o1).Data = dataSFG;
                // On failure Data is still assigned, so Data.HasValue is true for errors too; only
                // Status tells the two cases apart.
                return;
            }
            // 取得したデータより条件を満たしているかどうかチェックを行う
            // 参考ソース バージョンチェック SDScantyUtility.cs:DriveListCtrl.cs
            byte[] _compCode = System.Text.Encoding.ASCII.GetBytes(ReadSDSigunatureCommandInfo.CharacterCode);
            // The expected 16-byte ASCII code; the next line copies the same number of leading
            // bytes from buffer2 to compare against it.
            byte[] _sdCompCode = new byte[_compCode.Length];
            System.Buffer.BlockCopy(buffer2, 0, _sdCompCode, 0, _compCode.Length);

            // データ
            // ■シグネチャ情報
            dataSFG.SignatureDataForDebug = System.Text.Encoding.ASCII.GetString(buffer2, 0, ReadSDSigunatureCommandInfo.LengthCharacterCode).TrimEnd('\0');
            // Both signature fields first take the 16 bytes at offset 0, with trailing NULs
            // removed. SignatureData is cleared below if the media check fails, while the debug
            // copy keeps what was read.
            dataSFG.SignatureData = System.Text.Encoding.ASCII.GetString(buffer2, 0, ReadSDSigunatureCommandInfo.LengthCharacterCode).TrimEnd('\0');
            // ■ライフ情報 1
            dataSFG.LifeInformation1 = System.BitConverter.ToUInt64(buffer2, ReadSDSigunatureCommandInfo.Data4OffsetLifeInformation1);
            // ■ライフ情報 2(Byte単位)
            dataSFG.LifeInformation2 = System.BitConverter.ToUInt64(buffer2, ReadSDSigunatureCommandInfo.Data4OffsetLifeInformation2);
            // ■交替ブロック率
            // （offset 0x54から4Byte　Little Endian）
            dataSFG.SpareBlockRate = System.BitConverter.ToUInt32(buffer2, ReadSDSigunatureCommandInfo.Data4OffsetSpareBlockRate);

            // Target media need an exact 16-byte code match and a nonzero LifeInformation2; a
            // matching code with LifeInformation2 = 0 still goes to the else branch.
            if (System.Linq.Enumerable.SequenceEqual(_compCode, _sdCompCode) && (dataSFG.LifeInformation2 != 0))
            {
                // 挿入されているメディアチェック：シグネチャのデータにより、SFテラ/SF20に該当するか判定する
                // ■モデル名
                TraceLib.Trace("This is the target media.");
                dataSFG.SignatureData = System.Text.Encoding.ASCII.GetString(buffer2, 0, ReadSDSigunatureCommandInfo.LengthCharacterCode).TrimEnd('\0');
                // ※Vista 非対応（製品名が取得出来るのはVer.1.01以降。0xC0番地 から16バイト参照する）
                if ((buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 1] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 2] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 3] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 4] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 5] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 6] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 7] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 8] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 9] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 10] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 11] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 12] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 13] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 14] == 0xFF) &&
                    (buffer2[ReadSDSigunatureCommandInfo.Data4OffsetProductName + 15] == 0xFF))
                {
                    // Sixteen 0xFF bytes at 0xC0 mean no name is stored; without this test, ASCII
                    // decoding would turn each 0xFF into '?'.
                    dataSFG.ProductName = String.Empty;
                }
                else
                {
                    // Ver.1.01以前の場合はorg.0xC0番地からとなってしまうので、合わせて修正
                    dataSFG.ProductName = System.Text.Encoding.ASCII.GetString(buffer2, ReadSDSigunatureCommandInfo.Data4OffsetProductName, ReadSDSigunatureCommandInfo.Data4SizeProductName).TrimEnd('\0');
                }
            }
            else
            {
                // Non-target media keep the life and spare-block values read above, but
                // SignatureData becomes empty and ProductName stays null from the default struct.
                dataSFG.SignatureData = String.Empty;
                // Trace-level line, written only when the Trace bit of TraceLib's LogMode is set.
                TraceLib.Trace("This is not the target media.");
            }

            // 送信バッファ
            ((MediaInformationData)o1).Data = dataSFG;
        }

        /// <summary>
        /// メディア情報取得でのコマンド実行結果表
        /// </summary>
        /// <param name="buffer">結果表データ取得領域</param>
        /// <param name="o1">コマンド識別子</param>
        private void CmdResultForNvme(byte[] buffer1, byte[] buffer2, byte[] buffer3, object o1)
        {
            // [0]～ の 8btye
            ((MediaInformationData)o1).Status = (ErrorReason)BitConverter.ToUInt64(buffer1, 0);
            // [8]から 8btye
            ((MediaInformationData)o1).Win32Error = (uint)BitConverter.ToUInt64(buffer1, 8);
            // API側に反映／次回の参照に使用するため
            Win32Error = ((MediaInformationData)o1).Win32Error;

            // Zeroed struct as in CmdResultForDriveCheck; on this path nothing sets SignatureData,
            // so it stays null even on success.
            SFGSpecificValues dataSFG = new SFGSpecificValues();

            // エラーの場合は空で返す
            if ((((MediaInformationData)o1).Status != ErrorReason.Success))
            {
                ((MediaInformationData)o1).Data = dataSFG;
                // Status and Win32Error are already stored above, so the caller sees the failure
                // code even though Data holds zeros.
                return;
            }

            // データ
            // ■ライフ情報 1
            dataSFG.LifeInformation1 = buffer3[ReadNVMeCommandInfo.Data5OffsetLifeInformation1];
            // ■ライフ情報 2(Byte単位)
            dataSFG.LifeInformation2 = buffer3[ReadNVMeCommandInfo.Data5OffsetLifeInformation2];
            // 交替ブロック率
            dataSFG.SpareBlockRate = buffer3[ReadNVMeCommandInfo.Data5OffsetSpareBlockRate];
            // The life and spare-block values above are single bytes of buffer3, so each is at
            // most 255. The vendor ID is joined big-endian from two bytes of buffer2, e.g. MSB
            // 0x12 and LSB 0x34 give 0x1234.
            dataSFG.SubsystemVendorID = (UInt16)(((buffer2[DriveCheckInfo.CommandInfo.Data2OffsetMsbSubsystemVendorID]) << 8) | buffer2[DriveCheckInfo.CommandInfo.Data2OffsetLsbSubsystemVendorID]);
            // The product name is the 40-byte field at 0x18 of buffer2, with trailing NULs
            // removed.
            dataSFG.ProductName = System.Text.Encoding.ASCII.GetString(buffer2, ReadNVMeCommandInfo.Data4OffsetProductName, ReadNVMeCommandInfo.Data4SizeProductName).TrimEnd('\0');

            // 送信バッファ
            ((MediaInformationData)o1).Data = dataSFG;
        }

        /// <summary>
        /// メディア情報取得でのコマンド実行結果表
        /// </summary>
        /// <param name="buffer">結果表データ取得領域</param>
        /// <param name="o1">コマンド識別子</param>
        private void CmdResultForScsiInquiry(byte[] buffer1, byte[] buffer2, byte[] buffer3, object o1)
        {
            // [0]～ の 8byte
            ((MediaInformationData)o1).Status = (ErrorReason)BitConverter.ToUInt64(buffer1, 0);
            // [8]から 8btye
            ((MediaInformationData)o1).Win32Error = (uint)BitConverter.ToUInt64(buffer1, 8);
            // API側に反映／次回の参照に使用するため
            Win32Error = ((MediaInformationData)o1).Win32Error;

            // Zeroed struct again; this decoder sets only the two strings, so the life values,
            // spare-block rate and vendor ID stay 0.
            SFGSpecificValues dataSFG = new SFGSpecificValues();

            // エラーの場合は空で返す
            if ((((MediaInformationData)o1).Status != ErrorReason.Success))
            {
                ((MediaInformationData)o1).Data = dataSFG;
                return;
            }
            // データ
            dataSFG.SignatureData = System.Text.Encoding.ASCII.GetString(buffer2, DriveCheckInfo.CommandInfo.Data2OffsetSignature, DriveCheckInfo.CommandInfo.Data2SizeSignature).Trim();
            // Trim strips whitespace at both ends, unlike the NUL-only TrimEnd in the other
            // decoders; the offsets and lengths come from DriveCheckInfo.CommandInfo.
            dataSFG.ProductName = System.Text.Encoding.ASCII.GetString(buffer2, DriveCheckInfo.CommandInfo.Data2OffsetProductName, DriveCheckInfo.CommandInfo.Data2SizeProductName).Trim();

            // 送信バッファ
            ((MediaInformationData)o1).Data = dataSFG;
        }
    }
}
