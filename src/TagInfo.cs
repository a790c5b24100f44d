namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// 取得したタグ情報を格納する内部用構造体
    /// </summary>
    internal struct TagInfo
    {
        /// <summary>
        /// EPC
        /// </summary>
        public byte[] EPC;

        /// <summary>
        /// 受信信号強度
        /// </summary>
        public int Rssi;
    }
}
