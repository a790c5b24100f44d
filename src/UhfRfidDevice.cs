/*
 * Wraps one reader handle obtained from the shared DLL wrapper. Open stores the native handle,
 * Close releases it and resets it to zero, and the finalizer calls Close. GetTags walks the
 * reader's tag list with FirstTag, then repeated NextTag until the wrapper throws, and turns each
 * result into a UhfRfidTag. Each tag gets delegates bound to this device's private methods, so tag
 * operations reach the native calls through whatever handle the reader field holds at call time.
 * That handle is zero until Open succeeds.
 */
using System;
using System.Collections.Generic;

namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// UHF RFID Reader Device class
    /// </summary>
    public class UhfRfidDevice
    {
        /// <summary>
        /// Native handle; IntPtr.Zero means closed, and IsOpen, Open and Close all test against it.
        /// </summary>
        private IntPtr reader = IntPtr.Zero;
        /// <summary>
        /// Does not open the reader; UhfRfidDeviceManager.GetDevices creates instances this way.
        /// </summary>
        internal UhfRfidDevice()
        {

        }

        /// <summary>
        /// destractor
        /// </summary>
        ~UhfRfidDevice()
        {
            // Releases the native handle if the owner never called Close; Close skips the native
            // call when the field is already zero.
            Close();
        }

        /// <summary>
        /// Open UHF RFID module
        /// </summary>
        public void Open()
        {
            // A second Open on an already open device fails with the unclassified code, and the
            // existing handle is kept.
            if (IntPtr.Zero != reader)
	        {
                throw new UhfRfidException(UhfRfidException.UR_ERR_UNCLASSIFIED);
	        }
            reader = UhfRfidDllSingleton.GetInstance().OpenUHFReader();
        }
        /// <summary>
        /// Close UHF RFID module
        /// </summary>
        public void Close()
        {
            if (IntPtr.Zero != reader)
            {
                UhfRfidDllSingleton.GetInstance().CloseUHFReader(reader);
                // Resetting to zero makes later Close calls, including the one from the finalizer,
                // skip the native call.
                reader = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Get tags
        /// </summary>
        /// <returns>list of tags</returns>
        public List<UhfRfidTag> GetTags()
        {
            List<UhfRfidTag> tags = new List<UhfRfidTag>();
            UhfRfidDllWrapper dllWrapper = UhfRfidDllSingleton.GetInstance();
            try
            {
                // FirstTag restarts the listing. If no tag is present it throws UR_ERR_NO_TAGS,
                // which the catch rethrows because the list is still empty.
                TagInfo tagInfo = dllWrapper.FirstTag(reader);
                tags.Add(CreateTag(tagInfo.EPC, tagInfo.Rssi));
                // UhfRfidTag keeps its own copy of the EPC, so the wrapper's array is zeroed once
                // it has been used.
                Array.Clear(tagInfo.EPC, 0, tagInfo.EPC.Length);

                // The loop has no exit condition; it ends only when NextTag throws, normally with
                // UR_ERR_NO_TAGS after the last tag.
                do
                {
                    tagInfo = dllWrapper.NextTag(reader);
                    tags.Add(CreateTag(tagInfo.EPC, tagInfo.Rssi));
                    Array.Clear(tagInfo.EPC, 0, tagInfo.EPC.Length);
                }
                while (true);
            }
            catch(UhfRfidException e){
                // Any other error propagates even if some tags were already collected, and those
                // tags are discarded.
                if (e.Cause != UhfRfidException.UR_ERR_NO_TAGS)
                {
                    throw;
                }
                // NO_TAGS with an empty list is passed on as an error. With one or more tags it is
                // the normal end: tags A and B are found, the third call throws NO_TAGS, Count is
                // 2, and the list is returned.
                if (tags.Count == 0)
                {
                    throw;
                }
            }
           

            return tags;
        }

        private UhfRfidTag CreateTag(byte[] epc, int rssi)
        {
            // The delegates capture this device, so every tag created here acts through this
            // device's reader field.
            TagActionFunctions func = new TagActionFunctions();
            {
                func.Select = new SelectTag(this.SelectTag);
                func.Read = new ReadTag(this.ReadTag);
                func.Write = new WriteTag(this.WriteTag);
                func.Kill = new KillTag(this.KillTag);
                func.Lock = new LockTag(this.LockTag);
            }

            return new UhfRfidTag(func, epc, rssi);
        }

        private void SelectTag(byte[] epc)
        {
            UhfRfidDllSingleton.GetInstance().SelectTag(reader, epc);
        }

        private void ReadTag(byte[] epc, ushort[] data, int bank, int address, int count, byte[] passcode)
        {
            // Argument order differs from the delegate: the wrapper takes bank, address and
            // passcode first, then data and count.
            UhfRfidDllSingleton.GetInstance().ReadTag(reader, bank, address, passcode, data, count);
        }

        private void WriteTag(byte[] epc, ushort[] data, int bank, int address, byte[] passcode)
        {
            UhfRfidDllSingleton.GetInstance().WriteTag(reader, data, bank, address, passcode);
        }

        private void KillTag(byte[] epc, byte[] passcode)
        {
            UhfRfidDllSingleton.GetInstance().KillTag(reader, passcode);
        }

        private void LockTag(byte[] epc, LockAction action, int bank, byte[] passcode)
        {
            UhfRfidDllSingleton.GetInstance().LockTag(reader, action, bank, passcode);
        }



        /// <summary>
        /// get handle is open or not
        /// </summary>
        public bool IsOpen
        {
            get{
                return IntPtr.Zero != reader;
            }
        }

        /// <summary>
        /// get/set power
        /// </summary>
        public int Power 
        {
            // Both accessors pass the current handle straight to the native reader; errors surface
            // as UhfRfidException.
            get
            {
                return UhfRfidDllSingleton.GetInstance().GetPower(reader);
            }
            set
            {
                UhfRfidDllSingleton.GetInstance().SetPower(reader, value);
            }
        }
    }
}
