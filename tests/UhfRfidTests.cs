/*
 * Exercises the device, tag and exception classes against a field of tags described in one temp
 * file, whose path is exported through TBUHFRFID_FIELD. Each field line gives a tag's EPC in hex,
 * its RSSI, then its access and kill passcodes. Each test writes its own field and opens a device
 * through OpenOn, usually selects the first tag, then checks either the data returned or, through
 * CauseOf, the Cause of the UhfRfidException thrown. The file and the variable are shared, so
 * every test rewrites the field before it opens a device.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Lorvolin.Dormenex.UhfRfid.Tests
{
    /// <summary>
    /// The jobs of the library, run through its public classes against the stand-in in stubs/.
    /// The stand-in's state is shared by the process, so these tests stay in one class.
    /// </summary>
    public class UhfRfidReaderTests
    {
        // The stand-in reads TBUHFRFID_FIELD with the native getenv, which
        // Environment.SetEnvironmentVariable does not reach on Linux.
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetEnv(string name, string value, int overwrite);
        /// <summary>
        /// Clearing the variable leaves GetDevices with no reader to find.
        /// </summary>
        [DllImport("libc", EntryPoint = "unsetenv")]
        private static extern int UnsetEnv(string name);

        /// <summary>
        /// Differs from the passcodes in the field lines, so the lock and kill tests use it as the
        /// wrong passcode.
        /// </summary>
        private static readonly byte[] NoPasscode = new byte[4];
        /// <summary>
        /// 36 words from 0x4000 to 0x4023, four hex digits each: 144 hex characters, a 72-byte EPC.
        /// </summary>
        private static readonly string LongEpc = string.Concat(Enumerable.Range(0, 36).Select(i => (0x4000 + i).ToString("X4")));
        /// <summary>
        /// Created once for the process; each SetField overwrites it.
        /// </summary>
        private static readonly string FieldPath = Path.GetTempFileName();

        /// <summary>
        /// Writes a field of tags ("EPC RSSI access kill" a line) where the stand-in reads it.
        /// </summary>
        private static void SetField(params string[] lines)
        {
            File.WriteAllLines(FieldPath, lines);
            // The file is written before the variable points at it, and overwrite 1 replaces a
            // path set by an earlier test.
            SetEnv("TBUHFRFID_FIELD", FieldPath, 1);
        }

        /// <summary>
        /// A device built as UhfRfidDeviceManager.GetDevices builds it, opened on the field.
        /// </summary>
        private static UhfRfidDevice OpenOn(params string[] lines)
        {
            SetField(lines);
            // The constructor is not public. Building the device here avoids GetDevices, whose
            // second call throws UR_ERR_UNCLASSIFIED in GetDevicesFindsTheReaderOnce.
            UhfRfidDevice device = (UhfRfidDevice)Activator.CreateInstance(typeof(UhfRfidDevice), nonPublic: true)!;
            device.Open();
            return device;
        }

        private static UhfRfidTag SelectOnly(UhfRfidDevice device)
        {
            // With a one-line field this is the only tag.
            UhfRfidTag tag = device.GetTags()[0];
            tag.Select();
            return tag;
        }

        private static uint CauseOf(Action action)
        {
            // Assert.Throws needs exactly UhfRfidException, not a derived type, and hands back the
            // exception so its Cause can be compared.
            return Assert.Throws<UhfRfidException>(action).Cause;
        }

        [Fact]
        public void GetDevicesFindsTheReaderOnce()
        {
            UnsetEnv("TBUHFRFID_FIELD");
            Assert.Equal(UhfRfidException.UR_ERR_DEVICENOTFOUND, CauseOf(() => UhfRfidDeviceManager.GetDevices()));

            SetField("E2001234 -50 00000000 00000000");
            UhfRfidDevice device = Assert.Single(UhfRfidDeviceManager.GetDevices());
            Assert.False(device.IsOpen);
            // With a field present the first call succeeds, but a second call throws.
            Assert.Equal(UhfRfidException.UR_ERR_UNCLASSIFIED, CauseOf(() => UhfRfidDeviceManager.GetDevices()));
        }

        [Fact]
        public void OpenAndCloseFollowIsOpen()
        {
            UhfRfidDevice device = OpenOn("E2001234 -50 00000000 00000000");
            Assert.True(device.IsOpen);
            // Opening an open device throws, while the second Close below does not.
            Assert.Equal(UhfRfidException.UR_ERR_UNCLASSIFIED, CauseOf(() => device.Open()));

            device.Close();
            Assert.False(device.IsOpen);
            device.Close();
            // A property read is not a statement, so Power is assigned to a local; on a closed
            // device it throws UR_ERR_INVALID_HANDLE.
            Assert.Equal(UhfRfidException.UR_ERR_INVALID_HANDLE, CauseOf(() => { int power = device.Power; }));
        }

        [Fact]
        public void PowerSetIsPowerRead()
        {
            UhfRfidDevice device = OpenOn("E2001234 -50 00000000 00000000");
            device.Power = 17;
            Assert.Equal(17, device.Power);
            device.Close();
        }

        [Fact]
        public void GetTagsReturnsEveryTagEvenWithLongEpc()
        {
            UhfRfidDevice device = OpenOn("E2001234 -50 00000000 00000000", LongEpc + " -73 00000000 00000000");
            var tags = device.GetTags();
            // Tags come back in field-line order, the 72-byte EPC whole.
            Assert.Equal(new[] { "E2001234", LongEpc }, tags.Select(t => Convert.ToHexString(t.EPC)));
            Assert.Equal(new[] { -50, -73 }, tags.Select(t => t.Rssi));
            device.Close();

            // No lines gives an empty file, so GetTags throws UR_ERR_NO_TAGS rather than returning
            // an empty list.
            device = OpenOn();
            Assert.Equal(UhfRfidException.UR_ERR_NO_TAGS, CauseOf(() => device.GetTags()));
            device.Close();
        }

        [Fact]
        public void ReadGivesTheEpcWordsOfTheSelectedTag()
        {
            UhfRfidDevice device = OpenOn("E2001234ABCD -50 00000000 00000000");
            UhfRfidTag tag = SelectOnly(device);
            ushort[] data = new ushort[3];
            tag.Read(data, 1, 0, 3, NoPasscode);
            // Bytes pair up high byte first: E2 00 gives 0xE200.
            Assert.Equal(new ushort[] { 0xE200, 0x1234, 0xABCD }, data);

            // A count of 4 against the 3-element array throws UR_ERR_BUFFERTOOSMALL.
            Assert.Equal(UhfRfidException.UR_ERR_BUFFERTOOSMALL, CauseOf(() => tag.Read(data, 1, 0, 4, NoPasscode)));
            device.Close();
        }

        [Fact]
        public void WriteChangesOnlyTheWordsWritten()
        {
            UhfRfidDevice device = OpenOn("E2001234 -50 00000000 00000000");
            UhfRfidTag tag = SelectOnly(device);
            tag.Write(new ushort[] { 0x1111, 0x2222 }, 3, 1, NoPasscode);

            ushort[] data = new ushort[4];
            tag.Read(data, 3, 0, 4, NoPasscode);
            // Words 0 and 3 keep their value of 0; only offsets 1 and 2 changed.
            Assert.Equal(new ushort[] { 0, 0x1111, 0x2222, 0 }, data);
            device.Close();
        }

        [Fact]
        public void LockedBankNeedsThePasscode()
        {
            byte[] passcode = { 0x12, 0x34, 0x56, 0x78 };
            // The third column, 12345678, matches the passcode bytes 12 34 56 78.
            UhfRfidDevice device = OpenOn("E2001234 -50 12345678 00000000");
            UhfRfidTag tag = SelectOnly(device);
            tag.Lock(LockAction.PasscodeAccessible, 3, passcode);

            ushort[] data = { 0x5A5A };
            // After the lock, a write with the wrong passcode throws UR_ERR_MEMORY_LOCKED, and the
            // same write with the right one succeeds.
            Assert.Equal(UhfRfidException.UR_ERR_MEMORY_LOCKED, CauseOf(() => tag.Write(data, 3, 0, NoPasscode)));
            tag.Write(data, 3, 0, passcode);

            // A LockAction of 4 is rejected with UR_ERR_INVALID_PARAMETER.
            Assert.Equal(UhfRfidException.UR_ERR_INVALID_PARAMETER, CauseOf(() => tag.Lock((LockAction)4, 3, passcode)));
            device.Close();
        }

        [Fact]
        public void KilledTagIsGoneFromInventory()
        {
            // Only the first tag has a kill passcode, 87654321.
            UhfRfidDevice device = OpenOn("E2001234 -50 00000000 87654321", "E2005678 -55 00000000 00000000");
            UhfRfidTag tag = SelectOnly(device);
            // A wrong passcode throws UR_ERR_KILL, and the tag stays in the field.
            Assert.Equal(UhfRfidException.UR_ERR_KILL, CauseOf(() => tag.Kill(NoPasscode)));

            tag.Kill(new byte[] { 0x87, 0x65, 0x43, 0x21 });
            // After the kill, only the second tag answers the inventory.
            Assert.Equal("E2005678", Convert.ToHexString(Assert.Single(device.GetTags()).EPC));
            device.Close();
        }
    }

    public class UhfRfidExceptionTests
    {
        [Fact]
        public void CauseKeepsTheCodeAndGivesItsMessage()
        {
            UhfRfidException known = new UhfRfidException(UhfRfidException.UR_ERR_DEVICENOTFOUND);
            Assert.Equal(UhfRfidException.UR_ERR_DEVICENOTFOUND, known.Cause);
            Assert.Equal("The device is not found.", known.Message);

            // A code with no known message keeps its value as Cause and has an empty Message.
            UhfRfidException unknown = new UhfRfidException(0x12345u);
            Assert.Equal(0x12345u, unknown.Cause);
            Assert.Equal("", unknown.Message);
        }
    }
}
