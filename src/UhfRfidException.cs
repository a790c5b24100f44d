using System;

using System.Runtime.Serialization;


namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// UHF RFID Reader Device Exception class 
    /// <para>該当現象が発生した場合に投げ(throw)される例外クラス。</para>
    /// </summary>
    [Serializable()]
    public class UhfRfidException : Exception
    {
        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： 正常終了</para>
        /// </summary>
        public const uint UR_OK = 0;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： 未分類のエラー</para>
        /// </summary>
        public const uint UR_ERR_UNCLASSIFIED = 1;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： 無効なハンドル</para>
        /// </summary>
        public const uint UR_ERR_INVALID_HANDLE = 2;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： パラメータが不正</para>
        /// </summary>
        public const uint UR_ERR_INVALID_PARAMETER = 3;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： もうタグが無い</para>
        /// </summary>
        public const uint UR_ERR_NO_TAGS = 4;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード：命令送信に失敗</para>
        /// </summary>
        public const uint UR_ERR_COMMAND_SEND = 5;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード：命令の受信に失敗</para>
        /// </summary>
        public const uint UR_ERR_COMMAND_RECEIVE = 6;
        
        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： 受信バッファが小さい。</para>
        /// </summary>
        public const uint UR_ERR_BUFFERTOOSMALL = 7;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： 受信バッファが大きすぎる</para>
        /// </summary>
        public const uint UR_ERR_BUFFERTOOBIG = 8;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF デバイスが見つからない</para>
        /// </summary>
        public const uint UR_ERR_DEVICENOTFOUND = 9;

        /// <summary>
        /// 自ｴﾗｰ
        /// <para>UHF RFID 固有のエラーコード： システムエラー</para>
        /// </summary>
        public const uint UR_ERR_SYSTEM = 10;

        /// <summary>
        /// UHF RFID モジュールエラーコード： リクエストが許可されていない
        /// </summary>
        public const uint UR_ERR_REQ_NOT_ALLOWED = 0x10001;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグアクセス失敗
        /// </summary>
        public const uint UR_ERR_ACCESS = 0x10002;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグキル処理失敗
        /// </summary>
        public const uint UR_ERR_KILL = 0x10003;

        /// <summary>
        /// UHF RFID モジュールエラーコード： 応答なし
        /// </summary>
        public const uint UR_ERR_NOREPLY = 0x10004;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグメモリバンクのロック失敗
        /// </summary>
        public const uint UR_ERR_LOCK = 0x10005;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグメモリバンクへの書き込み失敗
        /// </summary>
        public const uint UR_ERR_WRITE = 0x10006;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグメモリバンクの消去失敗
        /// </summary>
        public const uint UR_ERR_ERASE = 0x10007;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグメモリ読み取り失敗
        /// </summary>
        public const uint UR_ERR_READ = 0x10008;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグ選択失敗
        /// </summary>
        public const uint UR_ERR_SELECT = 0x10009;

        /// <summary>
        /// UHF RFID モジュールエラーコード： チャンネルタイムアウト
        /// </summary>
        public const uint UR_ERR_CHANNEL_TIMEOUT = 0x1000A;

        /// <summary>
        /// UHF RFID モジュールエラーコード： パラメータが不正
        /// </summary>
        public const uint UR_ERR_INVALID_PARAMETER2 = 0x1000F;

        /// <summary>
        /// UHF RFID モジュールエラーコード： EAS コードが不正
        /// </summary>
        public const uint UR_ERR_EASCODE = 0x10020;
        
        
        /// <summary>
        /// UHF RFID モジュールエラーコード： その他
        /// </summary>
        public const uint UR_ERR_OTHER = 0x10080;

        /// <summary>
        /// UHF RFID モジュールエラーコード： メモリオーバーラン
        /// </summary>
        public const uint UR_ERR_MEMORY_OVERRUN = 0x10083;

        /// <summary>
        /// UHF RFID モジュールエラーコード： メモリがロック状態
        /// </summary>
        public const uint UR_ERR_MEMORY_LOCKED = 0x10084;

        /// <summary>
        /// UHF RFID モジュールエラーコード： 電力が不足
        /// </summary>
        public const uint UR_ERR_INSUFFICIENT_POWER = 0x1008B;

        /// <summary>
        /// UHF RFID モジュールエラーコード： タグがサポート対象外
        /// </summary>
        public const uint UR_ERR_NONSPECIFIC = 0x1008F;

        /// <summary>
        /// UHF RFID モジュールエラーコード： 不正なアドレスアクセス
        /// </summary>
        public const uint UR_ERR_READONLY_ADDRESS = 0x100A0;

        /// <summary>
        /// UHF RFID モジュールエラーコード： 無線通信が無効
        /// </summary>
        public const uint UR_ERR_PCIE_RADIO_DISABLED = 0x100B0;

        /// <summary>
        /// UHF RFID モジュールエラーコード： 不明なセキュリティエラー
        /// </summary>
        public const uint UR_ERR_SECURITY_FAILURE = 0x100FE;

        /// <summary>
        /// UHF RFID モジュールエラーコード： ハードウェアエラー
        /// </summary>
        public const uint UR_ERR_HW_FAILURE = 0x100FF;
        

        /// <summary>
        /// UhfRfidException constructor
        /// </summary>
        public UhfRfidException()
            : base()
        {
        }

        /// <summary>
        /// UhfRfidException constructor (string message)
        /// </summary>
        /// <param name="message">Message</param>
        public UhfRfidException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// UhfRfidException constructor (string message, inner exception)
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="inner">Inner exception</param>
        public UhfRfidException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// UhfRfidException constructor (uint cause)
        /// </summary>
        /// <param name="cause">UHF RFID module error number</param>
        public UhfRfidException(uint cause)
            : base(getCauseMessage(cause))
        {
            // Cause keeps the raw code, so callers can test it, as GetTags does with
            // UR_ERR_NO_TAGS.
            this.Cause = cause;
        }

        /// <summary>
        /// UhfRfidException constructor (uint cause, string message)
        /// </summary>
        /// <param name="cause">UHF RFID module error number</param>
        /// <param name="message">Message</param>
        public UhfRfidException(uint cause, string message)
            : base(message)
        {
            this.Cause = cause;
        }

        /// <summary>
        /// UhfRfidException constructor (uint cause, string message, inner exception)
        /// </summary>
        /// <param name="cause">UHF RFID module error number</param>
        /// <param name="message">Message</param>
        /// <param name="inner">Inner exception</param>
        public UhfRfidException(uint cause, string message, Exception inner)
            : base(message, inner)
        {
            this.Cause = cause;
        }
   
        /// <summary>
        /// Sets serialization data
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Cause is not added to the serialization data.
            base.GetObjectData(info, context);
        }

       /// <summary>
        /// UHF RFID module Cause
       /// </summary>
        public uint Cause
        {
            // Cause stays 0, the same value as UR_OK, when a constructor that takes no cause is
            // used.
            get;
            private set;
        }


        /// <summary>
        /// エラー番号に対応するメッセージを返す関数
        /// </summary>
        /// <param name="cause">エラー番号</param>
        /// <returns>メッセージ</returns>
        private static String getCauseMessage(uint cause)
        {
            // Codes 1 to 10 are this library's own errors. Codes from 0x10001 up are errors
            // reported by the module.
            switch (cause)
            {
                case UR_OK:
                    return "Success.";

                case UR_ERR_UNCLASSIFIED:
                    return "Unclassified error.";

                case UR_ERR_INVALID_HANDLE:
                    return "Handle is not valid.";

                case UR_ERR_INVALID_PARAMETER:
                    return "Function Parameter is invalid.";

                case UR_ERR_NO_TAGS:
                    return "No more tag information to return.";

                case UR_ERR_COMMAND_SEND:
                    return "Failed to send command.";

                case UR_ERR_COMMAND_RECEIVE:
                    return "Failed to receive command response.";

                case UR_ERR_BUFFERTOOSMALL:
                    return "The read buffer is too small.";

                case UR_ERR_BUFFERTOOBIG:
                    return "The write buffer is too big.";

                case UR_ERR_DEVICENOTFOUND:
                    return "The device is not found.";

                case UR_ERR_SYSTEM:
                    return "System error has occurred.";

                case UR_ERR_REQ_NOT_ALLOWED:
                    return "Request for tag access is failed.";

                case UR_ERR_ACCESS:
                    return "Request not permitted or no tag response to reader.";

                case UR_ERR_KILL:
                    return "Tag killing is failed.";

                case UR_ERR_NOREPLY:
                    return "Tag does not reply.";

                case UR_ERR_LOCK:
                    return "Locking a certain tag memory bank is failed.";

                case UR_ERR_WRITE:
                    return "Writing to tag memory bank is failed.";

                case UR_ERR_ERASE:
                    return "Erasing of tag memory bank is failed.";

                case UR_ERR_READ:
                    return "Reading tag memory is failed.";

                case UR_ERR_SELECT:
                    return "Selecting a certain tag is failed.";

                case UR_ERR_CHANNEL_TIMEOUT:
                    return "Occupation of channel overtimed.";

                // This code comes from the module, as opposed to the library's own
                // UR_ERR_INVALID_PARAMETER (3).
                case UR_ERR_INVALID_PARAMETER2:
                    return "Function parameter is invalid.";

                case UR_ERR_EASCODE:
                    return "EAS code is invalid.";

                case UR_ERR_OTHER:
                    return "Unexpected error.";

                case UR_ERR_MEMORY_OVERRUN:
                    return "Specified memory location does not exist.";

                case UR_ERR_MEMORY_LOCKED:
                    return "Specified memory location is locked.";

                case UR_ERR_INSUFFICIENT_POWER:
                    return "Power is not sufficient for memory-write operation.";

                case UR_ERR_NONSPECIFIC:
                    return "Not supported by tag.";

                case UR_ERR_READONLY_ADDRESS:
                    return "Specified memory location is read-only or invalid.";

                case UR_ERR_PCIE_RADIO_DISABLED:
                    return "Radio operation has been disabled.";

                case UR_ERR_SECURITY_FAILURE:
                    return "Checking security protection failed.";

                case UR_ERR_HW_FAILURE:
                    return "Module or tag is not responding.";

                // Unknown codes get this fallback, and the numeric value is still available
                // through Cause.
                default:
                    return "";
            }
        }    
    }
}
