namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// UHF RFID Reader module DLL wrapper holder class
    /// </summary>
    class UhfRfidDllSingleton
    {
        /// <summary>
        /// A single wrapper instance is shared by every device and by the manager.
        /// </summary>
        private static UhfRfidDllWrapper dllWrapper = new UhfRfidDllWrapper();
        public static UhfRfidDllWrapper GetInstance()
        {
            return dllWrapper;
        }
    }
}
