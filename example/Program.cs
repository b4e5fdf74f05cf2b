using System;
using System.IO;
using ObteRia;

namespace Example
{
    /// <summary>
    /// Turns an Intel HEX file into the bootloader's programming packets for one memory region and
    /// prints each packet that holds data as hex on one line.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe FILE.hex ADDRESS SIZE   (ADDRESS and SIZE of the memory region in hex)");
                return 1;
            }

            long MemReg_Address = Convert.ToInt64(args[1], 16);
            long MemReg_Size = Convert.ToInt64(args[2], 16);
            byte[] program_data;

            // 1. The region's image, 1 byte per address, 1 region
            using (FileStream fileStream = new FileStream(args[0], FileMode.Open, FileAccess.Read))
                program_data = FormatHexFileClass.FormatHexFile(fileStream, MemReg_Address, MemReg_Size, 1, 1);

            // 2. One PROGRAM packet after the other, each starting where the last one ended
            long address = MemReg_Address;
            long program_data_index = 0;
            byte programming_status = 0;
            while (programming_status != 0xFF && address < MemReg_Address + MemReg_Size)
            {
                byte[] packet = USBCOMMClassBootLoader.GetProgramPicBuffer(address, program_data, program_data_index,
                    56, 1, MemReg_Address, MemReg_Size,
                    out programming_status, out address, out program_data_index);
                if (programming_status != 1) // 1: blank packet, nothing to program
                    Console.WriteLine(BitConverter.ToString(packet));
            }
            return 0;
        }
    }
}
