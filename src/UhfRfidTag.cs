using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// EPC process functions
    /// </summary>
    internal struct TagActionFunctions
    {
        #region init function
        /// <summary>
        /// タグを選択
        /// </summary>
        public SelectTag Select;

        /// <summary>
        /// タグを読み込み
        /// </summary>
        public ReadTag Read;

        /// <summary>
        /// タグを書き込み
        /// </summary>
        public WriteTag Write;

        /// <summary>
        /// タグを削除
        /// </summary>
        public KillTag Kill;

        /// <summary>
        /// タグをロック
        /// </summary>
        public LockTag Lock;
        #endregion
    }
    /// <summary>
    /// タグに対する操作
    /// </summary>
    public class UhfRfidTag
    {
        /// <summary>
        /// タグ操作関数
        /// </summary>
        private TagActionFunctions tagFuncs;

        /// <summary>
        /// Stores a private copy of the EPC, so the caller can clear or reuse its own array.
        /// </summary>
        internal UhfRfidTag(TagActionFunctions func, byte[] epc, int rssi)
        {
            this.tagFuncs = func;

            //  EPCを保持
            this._EPC = new byte[epc.Length];
            epc.CopyTo(this._EPC, 0);

            this.Rssi = rssi;
        }

        #region public function
        /// <summary>
        /// Selects tag.
        /// </summary>
        public void Select()
        {
            // The handlers get a fresh copy of the EPC from the property, so they cannot change
            // the stored EPC.
            this.tagFuncs.Select.Invoke(this.EPC);
        }
        /// <summary>
        /// Reads data from tag.
        /// </summary>
        /// <param name="data">Array to get target data. </param>
        /// <param name="bank">Memory bank to read.</param>
        /// <param name="address">Memory address to read.</param>
        /// <param name="count">Counts to read data.</param> 
        /// <param name="passcode">Secret code to approve reading.</param>
        public void Read(UInt16[] data, int bank, int address, int count, byte[] passcode)
        {
            // Throws UR_ERR_BUFFERTOOSMALL if count is greater than data.Length.
            this.tagFuncs.Read(this.EPC, data, bank, address, count, passcode);
        }
        /// <summary>
        /// Writres data to tag.
        /// </summary>
        /// <param name="data">Array including the data to write.</param>
        /// <param name="bank">Memory bank to write.</param>
        /// <param name="address">Memory address to write.</param>
        /// <param name="passcode">Secret code to approve writing.</param>
        public void Write(UInt16[] data, int bank, int address, Byte[] passcode)
        {
            // The whole data array is written, and its length in words is sent as the data length.
            this.tagFuncs.Write.Invoke(this.EPC, data, bank, address, passcode);
        }
        /// <summary>
        /// Kill tag.
        /// </summary>
        /// <param name="passcode">Secret code to approve killing.</param>
        public void Kill(byte[] passcode)
        {
            this.tagFuncs.Kill.Invoke(this.EPC, passcode);
        }
        /// <summary>
        /// Locks its own memory area to prevent overwriting of its own memory area.
        /// </summary>
        /// <param name="action">Value to set the locked state of memory bank/parts.</param>
        /// <param name="bank">Memory bank to lock.</param>
        /// <param name="passcode">Secret code to approve locking.</param>
        public void Lock(LockAction action, int bank, byte[] passcode)
        {
            // An action outside the four defined values throws UR_ERR_INVALID_PARAMETER.
            this.tagFuncs.Lock.Invoke(this.EPC, action, bank, passcode);
        }

        /// <summary>
        /// EPC value raw;
        /// </summary>
        public byte[] EPC
        {
            get
            {
                // Returns a copy on each call, so the stored EPC cannot be changed from outside.
                byte[] epc = new byte[this._EPC.Length];
                this._EPC.CopyTo(epc, 0);
                return epc;
            }
        }

        /// <summary>
        /// received signal strength
        /// </summary>
        public int Rssi { get; internal set; }

        /// <summary>
        /// EPC value raw
        /// </summary>
        private byte[] _EPC;
        #endregion
    }
}
