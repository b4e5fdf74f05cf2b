/*
 * Tests for the bootloader packet builders, the Intel HEX reader and the small helper methods. The
 * two delegate types let shared check routines run against any method with a matching signature,
 * and the [Fact] methods pass the USBCOMMClassBootLoader and helper methods into them. FormatHex
 * writes HEX text to a temporary file and reads it back through FormatHexFileClass.FormatHexFile,
 * so every image test goes through the same reader. Inputs that could run for a long time are run
 * as tasks with a 10-second wait, so a hang fails the test instead of stalling the run.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObteRia;
using Xunit;

namespace Tests
{
    public delegate int QueryResults(byte[] INBuffer, out byte bytesPerPacket, out byte MemReg_Type, out long MemReg_Address, out long MemReg_Size);

    public delegate byte[] ProgramBuffer(long address, byte[] program_data, long program_data_index, long bytesPerPacket, byte bytesPerAddress,
        long MemReg_Address, long MemReg_Size, out byte programming_status, out long new_address, out long new_program_data_index);

    public class ObteRiaTests
    {
        // Shared by both parts' bootloader tests: both decode the query reply with the same layout.
        internal static void CheckQueryResults(QueryResults query)
        {
            byte[] reply = new byte[65];
            // Multi-byte fields are read low byte first: bytes 5 and 6 as 0x00, 0x10 give 0x1000.
            reply[1] = 0x02; reply[2] = 56; reply[4] = 1;
            reply[5] = 0x00; reply[6] = 0x10;   // address 0x1000
            reply[9] = 0x00; reply[10] = 0x50;  // size 0x5000
            byte bytesPerPacket, type;
            long address, size;
            // A well-formed reply makes the query method return 1.
            Assert.Equal(1, query(reply, out bytesPerPacket, out type, out address, out size));
            Assert.Equal(56, bytesPerPacket);
            Assert.Equal(1, type);
            Assert.Equal(0x1000, address);
            Assert.Equal(0x5000, size);
        }

        // Shared by both parts' bootloader tests: a region of 0x80 addresses at 0x100, 1 byte per address, 56 bytes a packet.
        internal static void CheckProgramRules(ProgramBuffer program)
        {
            byte[] image = new byte[0x80];
            for (int i = 0; i < image.Length; i++) image[i] = 0xFF;
            // Everything but the first two bytes and the last is 0xFF.
            image[0] = 0x12; image[1] = 0x34; image[0x7F] = 0x99;
            byte status;
            long address, index;

            byte[] packet = program(0x100, image, 0, 56, 1, 0x100, 0x80, out status, out address, out index);
            Assert.Equal(0, status);
            // Bytes 2 to 5 hold the address 0x100 low byte first and byte 6 the byte count. The 56
            // data bytes end at byte 64, so they start at byte 9.
            Assert.Equal(new byte[] { 0x00, 0x05, 0x00, 0x01, 0x00, 0x00, 56, 0, 0, 0x12, 0x34, 0xFF }, Slice(packet, 0, 12));
            // Address and index both advance by the 56 bytes sent: 0x100 + 0x38 = 0x138.
            Assert.Equal(0x138, address);
            Assert.Equal(56, index);

            program(address, image, index, 56, 1, 0x100, 0x80, out status, out address, out index);
            // Addresses 0x138 to 0x16F are all 0xFF, so the packet is marked blank. Both the
            // address and the index still advance.
            Assert.Equal(1, status); // all 0XFF: nothing to program
            Assert.Equal(0x170, address);

            // The last 16 bytes reach the region's end: END PROGRAM, data right-aligned to byte [64].
            packet = program(address, image, index, 56, 1, 0x100, 0x80, out status, out address, out index);
            // Only 0x180 - 0x170 = 16 bytes remain, so the count is 16 and the data fills bytes 49
            // to 64. Status 0xFF is what ends the loop in the example program.
            Assert.Equal(0xFF, status);
            Assert.Equal(0x06, packet[1]);
            Assert.Equal(16, packet[6]);
            Assert.Equal(0x00, packet[48]);
            Assert.Equal(0xFF, packet[49]);
            Assert.Equal(0x99, packet[64]);
            Assert.Equal(0x180, address);

            // A blank packet at the region's end stays a plain PROGRAM packet with status 1.
            image[0x7F] = 0xFF;
            packet = program(0x170, image, 0x70, 56, 1, 0x100, 0x80, out status, out address, out index);
            // With no data, status is 1 and not 0xFF, so a caller also has to stop once the
            // address reaches the region's end.
            Assert.Equal(1, status);
            Assert.Equal(0x05, packet[1]);

            // 2 bytes per address: 0x40 addresses of FF FF FF 00 fill, 8 data bytes at byte offset 0x40.
            image = FormatHex(":0800400012345600789ABC004E\n:00000001FF\n", 0, 0x40, 2);
            program(0, image, 0, 56, 2, 0, 0x40, out status, out address, out index);
            // At 2 bytes per address a 56-byte packet covers 28 addresses, and the first 28 are
            // all fill.
            Assert.Equal(1, status);
            Assert.Equal(28, address);
            packet = program(address, image, index, 56, 2, 0, 0x40, out status, out address, out index);
            Assert.Equal(0, status);
            // Image bytes 56 to 111 fill bytes 9 to 64, so image byte 0x40 lands at byte 9 + 8 =
            // 17. Bytes 15 and 16 are fill.
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x12, 0x34, 0x56, 0x00, 0x78, 0x9A, 0xBC, 0x00, 0xFF }, Slice(packet, 15, 11));
            packet = program(address, image, index, 56, 2, 0, 0x40, out status, out address, out index);
            Assert.Equal(1, status);
            Assert.Equal(0x05, packet[1]);
            // The last 8 addresses (16 bytes) are fill again, so the region ends on a plain blank
            // packet.
            Assert.Equal(64, address);
        }

        internal static byte[] Slice(byte[] data, int start, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, start, part, 0, count);
            return part;
        }

        [Fact]
        public void BootloaderCommandsAndQueryReply()
        {
            Assert.Equal(0x08, USBCOMMClassBootLoader.GetResetDeviceCommand()[1]);
            Assert.Equal(0x02, USBCOMMClassBootLoader.GetQueryDeviceCommand()[1]);
            byte[] erase = USBCOMMClassBootLoader.GetEraseDeviceCommand();
            Assert.Equal(65, erase.Length);
            Assert.Equal(0x04, erase[1]);
            // Every byte after the command byte is zero.
            Assert.Equal(new byte[63], Slice(erase, 2, 63));
            CheckQueryResults(USBCOMMClassBootLoader.GetQueryDeviceResults);
        }

        [Fact]
        public void ProgrammingPackets()
        {
            CheckProgramRules(USBCOMMClassBootLoader.GetProgramPicBuffer);
        }

        static byte[] FormatHex(string text, long MemReg_Address, long MemReg_Size, byte bytesPerAddress)
        {
            // The reader takes a FileStream, so the text goes through a real file. The finally
            // block deletes it even when parsing throws.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, text);
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    return FormatHexFileClass.FormatHexFile(stream, MemReg_Address, MemReg_Size, bytesPerAddress, 1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HexFileToImage()
        {
            // A record below the region, one inside it, one past an extended linear address of
            // 0x0001, the end of file, and a record after it that must not be applied.
            byte[] image = FormatHex(":010000007788\n:0400100001020304E2\r\n:020000040001F9\n:02000000AABB99\n:00000001FF\n:01002000558A\n",
                0x10, 0xFFF8, 1);
            // Image index 0 is address 0x10, so the record at address 0 is dropped and byte 4
            // keeps the 0xFF fill. Both \n and \r\n line ends are accepted.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF }, Slice(image, 0, 5));
            // After the extended linear address 0x0001, record address 0 means 0x10000, and
            // 0x10000 - 0x10 = 0xFFF0.
            Assert.Equal(new byte[] { 0xAA, 0xBB }, Slice(image, 0xFFF0, 2));
            // The record after the end-of-file record would land here, so the index must still
            // hold the fill.
            Assert.Equal(0xFF, image[0x10]);

            // A record of 255 data bytes, the most a record holds.
            Task<byte[]> longRecord = Task.Run(() => FormatHex(":FF000000" + new string('0', 510) + "01\n:00000001FF\n", 0, 0x100, 1));
            Assert.True(longRecord.Wait(10000));
            // The 255 zero bytes end at index 0xFE, and the next byte keeps the fill.
            Assert.Equal(new byte[] { 0x00, 0xFF }, Slice(longRecord.Result, 0xFE, 2));
        }

        [Fact]
        public void BadChecksumStopsRecordsAndTwoByteFill()
        {
            // The second record's checksum is wrong: the file is refused, not returned in part.
            Assert.Throws<InvalidDataException>(() => FormatHex(":0100000011EE\n:0100010022DD\n:0100020033CA\n:00000001FF\n", 0, 4, 1));

            byte[] image = FormatHex(":00000001FF\n", 0, 4, 2);
            // Four addresses at 2 bytes each give 8 bytes, each address filled with FF FF FF 00.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0x00 }, Slice(image, 0, 8));
        }

        internal static void CheckHelpers(Func<long, long, long> add, Func<long, long, long> multiply, Func<string, long> stringToHex)
        {
            Assert.Equal(7, add(3, 4));
            Assert.Equal(-12, multiply(3, -4));
            Assert.Equal(31, stringToHex("1F"));
            Assert.Equal(2808, stringToHex("0AF8"));
            Assert.Equal(0xabcdef, stringToHex("abcdef"));
            // The 'x' is not a hex digit, and neither is the '-' below.
            Assert.Throws<FormatException>(() => stringToHex("0x1F"));
            Assert.Throws<FormatException>(() => stringToHex("-1"));
            // The leading zeros add nothing whatever their weight, so 301 characters still give 1.
            Task<long> longText = Task.Run(() => stringToHex(new string('0', 300) + "1"));
            Assert.True(longText.Wait(10000));
            Assert.Equal(1, longText.Result);
        }

        [Fact]
        public void Helpers()
        {
            CheckHelpers(AddClass.Add, MultiplyClass.Muliply, Sub.StringToHex);
        }
    }
}
