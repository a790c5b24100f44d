/*
 * Marshals managed calls into the native reader library. Each public method copies byte and word
 * arrays into unmanaged CoTaskMem buffers and calls the matching stdcall export.
 * CheckAndThrowError turns any non-zero status into a UhfRfidException, and finally blocks free
 * the buffers. Tag listing shares GetTag, which retries with a larger EPC buffer when the library
 * reports the buffer is too small. Every method takes the reader handle as an argument and keeps
 * no per-reader state, so the single instance held by UhfRfidDllSingleton serves every device.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// UHF RFID Reader module DLL wrapper class
    /// </summary>
    class UhfRfidDllWrapper
    {
        /// <summary>
        /// Matches the FirstTag and NextTag exports, so GetTag can drive either one.
        /// </summary>
        delegate uint GetTagFunc(IntPtr hReader, IntPtr pEPC, ref int pEPCLen, ref int pRssi);
        static class NativeMethods
        {
            #region 基本機能
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 OpenUHFReader(ref IntPtr hReader);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 CloseUHFReader(IntPtr hReader);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 GetPower(IntPtr hReader, ref UInt32 RFPower);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 SetPower(IntPtr hReader, int RFPower);
            #endregion

            #region 通信
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 FirstTag(IntPtr hReader, IntPtr pEPC, ref int pEPCLen, ref int pRssi);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 NextTag(IntPtr hReader, IntPtr pEPC, ref int pEPCLen, ref int pRssi);
            #endregion

            #region タグ操作命令
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 SelectTag(IntPtr hReader, IntPtr pEPC, int EPCLen);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 ReadTag(IntPtr hReader, int Bank, int Address, IntPtr pPasscode, int PasscodeLen, IntPtr pData, int DataLen);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 WriteTag(IntPtr hReader, int Bank, int Address, IntPtr pPasscode, int PasscodeLen, IntPtr pData, int DataLen);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 KillTag(IntPtr hReader, IntPtr pPasscode, int PasscodeLen);
            [DllImport("TbUHFRFID.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 LockTag(IntPtr hReader, int Action, int Bank, IntPtr pPasscode, int PasscodeLen);
            #endregion
        }

        /// <summary>
        /// EPC work size
        /// </summary>
        private const int epcWorkSize = 64;
        /// <summary>
        /// Upper bound for EPC buffer growth in GetTag. Starting at 64 and doubling, the sizes
        /// tried are 64, 128, 256, 512 and 1024 when the library leaves the length value unchanged.
        /// </summary>
        private const int epcWorkMaxSize = 1024;
        
        // cast functions
        private static Converter<short, UInt16> castShortToUShort = delegate(short src){ return (UInt16)src; };
        /// <summary>
        /// The casts reinterpret 16-bit values in unchecked context, so 0xFFFF and -1 map to each
        /// other. They are needed because Marshal.Copy has short[] overloads but none for ushort[].
        /// </summary>
        private static Converter<UInt16, short> castUShortToShort = delegate(UInt16 src) { return (short)src; };


        public UhfRfidDllWrapper()
        {

        }

        /// <summary>
        /// Only UR_OK (0) counts as success. Any other status, including codes missing from the
        /// exception's message table, becomes an exception carrying that code.
        /// </summary>
        private void CheckAndThrowError(uint err)
        {
            if (UhfRfidException.UR_OK != err)
            {
                throw new UhfRfidException(err);
            }
        }

        public IntPtr OpenUHFReader()
        {
            IntPtr hReader = IntPtr.Zero;
            // On failure no handle is returned, because the status check throws first.
            CheckAndThrowError(NativeMethods.OpenUHFReader(ref hReader));
            return hReader;
        }
        public void CloseUHFReader(IntPtr reader)
        {
            // A zero handle is treated as already closed and never reaches the library.
            if (IntPtr.Zero != reader)
            {
                CheckAndThrowError(NativeMethods.CloseUHFReader(reader));
            }
        }

        public int GetPower(IntPtr reader)
        {
            uint power = 0;
            CheckAndThrowError(NativeMethods.GetPower(reader, ref power));
            // The native power value is unsigned; the cast to int leaves values up to int.MaxValue
            // unchanged.
            return (int)power;
        }
        public void SetPower(IntPtr reader, int power)
        {
            CheckAndThrowError(NativeMethods.SetPower(reader, power));
        }

        /// <summary>
        /// Shared body of FirstTag and NextTag. epcLen is passed by reference, so after a
        /// successful call it holds the length the library reports, and exactly that many bytes are
        /// copied into a new managed array. Rssi is written straight into the returned struct.
        /// </summary>
        private TagInfo GetTag(IntPtr reader, GetTagFunc func)
        {
            IntPtr pEPCHead = IntPtr.Zero;
            int epcLen = epcWorkSize;

            TagInfo tagInfo;
            try
            {
                tagInfo = new TagInfo();
                while (epcWorkMaxSize >= epcLen)
                {
                    pEPCHead = Marshal.AllocCoTaskMem(epcLen);

                    uint err = func(reader, pEPCHead, ref epcLen, ref tagInfo.Rssi);

                    // A buffer that is too small is retried rather than thrown: the buffer is
                    // freed and the length doubled, e.g. 64 becomes 128, before the next try.
                    if (err == UhfRfidException.UR_ERR_BUFFERTOOSMALL)
                    {
                        Marshal.FreeCoTaskMem(pEPCHead);
                        // Zeroing the pointer keeps the finally block from freeing the same buffer
                        // a second time.
                        pEPCHead = IntPtr.Zero;

                        epcLen = epcLen * 2;
                        continue;
                    }

                    // Other failures leave through here, including UR_ERR_NO_TAGS at the end of a
                    // listing; the finally block still frees the buffer.
                    CheckAndThrowError(err);

                    tagInfo.EPC = new byte[epcLen];
                    Marshal.Copy(pEPCHead, tagInfo.EPC, 0, epcLen);
                    break;
                }
            }
            finally
            {
                // FreeCoTaskMem does nothing for IntPtr.Zero, so this runs unconditionally whether
                // or not a buffer is still held.
                Marshal.FreeCoTaskMem(pEPCHead);
            }

            return tagInfo;
        }

        public TagInfo FirstTag(IntPtr reader)
        {
            return this.GetTag(reader, NativeMethods.FirstTag);
        }

        public TagInfo NextTag(IntPtr reader)
        {
            return this.GetTag(reader, NativeMethods.NextTag);
        }

        public void SelectTag(IntPtr reader, byte[] epc)
        {
            IntPtr pEPC = IntPtr.Zero;
            try
            {
                // The whole managed EPC array is sent, and its byte length is passed as EPCLen.
                int epcLen = epc.Length;
                pEPC = Marshal.AllocCoTaskMem(epcLen);
                Marshal.Copy(epc, 0, pEPC, epcLen);

                uint err = NativeMethods.SelectTag(reader, pEPC, epcLen);

                CheckAndThrowError(err);

            }
            finally
            {
                Marshal.FreeCoTaskMem(pEPC);
            }
        }

        public void ReadTag(IntPtr reader, int bank, int address, byte[] passcode, UInt16[] data, int count)
        {
            IntPtr pPasscodeHead = IntPtr.Zero;
            IntPtr pDataHead = IntPtr.Zero;

            // count is a word count and must fit in the caller's array; e.g. data of 8 words with
            // count 10 is rejected before any native call.
            if (count > data.Length)
            {
                throw new UhfRfidException(UhfRfidException.UR_ERR_BUFFERTOOSMALL);
            }

            try
            {
                int passcodeLen = passcode.Length;
                pPasscodeHead = Marshal.AllocCoTaskMem(passcodeLen);
                Marshal.Copy(passcode, 0, pPasscodeHead, passcode.Length);


                // The unmanaged buffer is sized for the whole caller array at 2 bytes per word,
                // not just for count words.
                pDataHead = Marshal.AllocCoTaskMem(((Marshal.SizeOf((UInt16)0) * data.Length)));

                uint err = NativeMethods.ReadTag(reader, bank, address, pPasscodeHead, passcodeLen, pDataHead, count);

                CheckAndThrowError(err);

                // After a successful read the passcode buffer is copied back into the caller's
                // array, so any change the library makes there reaches the caller.
                Marshal.Copy(pPasscodeHead, passcode, 0, passcodeLen);

                Int16[] tempdata = new Int16[count];
                Marshal.Copy(pDataHead, tempdata, 0, tempdata.Length);


                // Only the first count entries of data are overwritten; later entries keep their
                // old values.
                Array.ConvertAll(tempdata, castShortToUShort).CopyTo(data,0);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pPasscodeHead);
                Marshal.FreeCoTaskMem(pDataHead);
            }
        }

        public void WriteTag(IntPtr reader, UInt16[] data, int bank, int address, byte[] passcode)
        {
            IntPtr pPasscodeHead = IntPtr.Zero;
            IntPtr pDataHead = IntPtr.Zero;

            try
            {
                int passcodeLen = passcode.Length;
                pPasscodeHead = Marshal.AllocCoTaskMem(passcodeLen);
                Marshal.Copy(passcode, 0, pPasscodeHead, passcode.Length);



                // Words are converted to short for Marshal.Copy; the bit patterns are kept.
                Int16[] tempdata = Array.ConvertAll(data, castUShortToShort);

                // Each 16-bit word takes two bytes, so 4 words need an 8-byte buffer. DataLen
                // below is the word count, not the byte count.
                int datasize = (tempdata.Length * 2);

                pDataHead = Marshal.AllocCoTaskMem(datasize);
                Marshal.Copy(tempdata, 0, pDataHead, tempdata.Length);

                uint err = NativeMethods.WriteTag(reader, bank, address, pPasscodeHead, passcodeLen, pDataHead, tempdata.Length);

                CheckAndThrowError(err);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pPasscodeHead);
                Marshal.FreeCoTaskMem(pDataHead);
            }
        }
        public void KillTag(IntPtr reader,byte[] passcode)
        {
            IntPtr pPasscodeHead = IntPtr.Zero;
            try
            {
                int passcodeLen = passcode.Length;
                pPasscodeHead = Marshal.AllocCoTaskMem(passcodeLen);
                Marshal.Copy(passcode, 0, pPasscodeHead, passcode.Length);

                uint err = NativeMethods.KillTag(reader, pPasscodeHead, passcodeLen);

                CheckAndThrowError(err);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pPasscodeHead);
            }
        }

        public void LockTag(IntPtr reader, LockAction action, int bank ,byte[] passcode)
        {
            IntPtr pPasscodeHead = IntPtr.Zero;

            try
            {
                int passcodeLen = passcode.Length;
                pPasscodeHead = Marshal.AllocCoTaskMem(passcodeLen);
                Marshal.Copy(passcode, 0, pPasscodeHead, passcode.Length);

                // Maps each named LockAction to the integer the library receives; the mapped
                // numbers equal the enum's own values.
                Dictionary<LockAction, int> lockActionCodes = new Dictionary<LockAction, int>();
                lockActionCodes.Add(LockAction.Accessible, 0);// read lock
                lockActionCodes.Add(LockAction.AlwaysAccessible, 1);// read mildlock
                lockActionCodes.Add(LockAction.PasscodeAccessible, 2);// lock
                lockActionCodes.Add(LockAction.AlwaysNotAccessible, 3); //hardlock
                
                try
                {
                    // An action outside the four named values, such as (LockAction)7, is not in
                    // the map. The lookup then throws KeyNotFoundException, which is reported as
                    // UR_ERR_INVALID_PARAMETER before the library is called.
                    uint err = NativeMethods.LockTag(reader, lockActionCodes[action], bank, pPasscodeHead, passcodeLen);

                    CheckAndThrowError(err);
                }
                catch (KeyNotFoundException )
                {
                    throw new UhfRfidException(UhfRfidException.UR_ERR_INVALID_PARAMETER);
                }
            }
            finally
            {
                // Runs even when the lookup or the status check throws.
                Marshal.FreeCoTaskMem(pPasscodeHead);
            }
        }
    }
}
