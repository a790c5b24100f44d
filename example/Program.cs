/*
 * Opens the first reader found, sets its power, lists every tag in range, then reads the first
 * tag's EPC bank, writes two words to its user bank and reads them back. A failing step throws
 * UhfRfidException, which prints its Cause and message and makes Main return 1 instead of 0.
 */
using System;
using System.Collections.Generic;

namespace Lorvolin.Dormenex.UhfRfid.Example
{
    /// <summary>
    /// Finds the reader, takes an inventory, then reads and writes the first tag.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // The same four-byte passcode goes to every Read and Write below.
            byte[] passcode = new byte[4];
            try
            {
                UhfRfidDevice device = UhfRfidDeviceManager.GetDevices()[0];
                device.Open();

                device.Power = 20;
                Console.WriteLine("Power: {0} dBm", device.Power);

                List<UhfRfidTag> tags = device.GetTags();
                foreach (UhfRfidTag tag in tags)
                {
                    Console.WriteLine("Tag: EPC {0}, RSSI {1}", Convert.ToHexString(tag.EPC), tag.Rssi);
                }

                UhfRfidTag first = tags[0];
                // Read and Write act on the selected tag, so the first tag is selected before
                // them.
                first.Select();

                // Two EPC bytes make one word: a 12-byte EPC gives 6 words, all read from word 0
                // of bank 1.
                UInt16[] epcWords = new UInt16[first.EPC.Length / 2];
                first.Read(epcWords, 1, 0, epcWords.Length, passcode);
                Console.WriteLine("EPC bank: {0}", string.Join(" ", Array.ConvertAll(epcWords, w => w.ToString("X4"))));

                // Writes two words at word offset 0 of bank 3, which the next Read fetches back.
                first.Write(new UInt16[] { 0x1234, 0xABCD }, 3, 0, passcode);
                UInt16[] user = new UInt16[2];
                first.Read(user, 3, 0, user.Length, passcode);
                Console.WriteLine("User bank: {0}", string.Join(" ", Array.ConvertAll(user, w => w.ToString("X4"))));

                device.Close();
                return 0;
            }
            catch (UhfRfidException e)
            {
                Console.WriteLine("Cause {0}: {1}", e.Cause, e.Message);
                return 1;
            }
        }
    }
}
