using System;
using System.Collections.Generic;

namespace Lorvolin.Dormenex.UhfRfid
{
	/// <summary>
	/// UHF RFID Reader Device class
	/// <para> This class has one device </para>
	/// </summary>
    public class UhfRfidDeviceManager
    {
        /// <summary>
        /// device reader objects
        /// </summary>
        private static List<UhfRfidDevice> devices = new List<UhfRfidDevice>();

        /// <summary>
        /// get devices
        /// </summary>
        public static List<UhfRfidDevice> GetDevices()
        {
            // Probe handle, used only to check that the module is present.
            IntPtr reader = IntPtr.Zero;
	        // already set
            if (devices.Count != 0)
            {
		        // The list can be filled only once, so every call after the first one throws.
		        throw new UhfRfidException(UhfRfidException.UR_ERR_UNCLASSIFIED);
            }
            // try open
            reader = UhfRfidDllSingleton.GetInstance().OpenUHFReader();
            // Kept as a fallback in case the open call returns success but no handle.
            if (IntPtr.Zero == reader)
            {
                // can't find
                throw new UhfRfidException(UhfRfidException.UR_ERR_DEVICENOTFOUND);
            }
            // close
            UhfRfidDllSingleton.GetInstance().CloseUHFReader(reader);

            // The device is returned closed. Callers must call Open before they use it.
            devices.Add(new UhfRfidDevice());


            // Returns a copy, so callers cannot change the static list.
            return new List<UhfRfidDevice>(devices);
        }
    }
}
