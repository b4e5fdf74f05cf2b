using System;
using System.IO;
using System.Windows.Forms;

namespace ObteRia
{
    /// <summary>
    /// Turns an Intel HEX file into a flat image of one memory region, indexed by byte offset from
    /// the region start.
    /// </summary>
    public class FormatHexFileClass
    {
        public static byte[] FormatHexFile(FileStream fileSupportFileStream, 
                                       long MemReg_Address, 
                                       long MemReg_Size,
                                       byte bytesPerAddress, 
                                       byte memoryRegionsDetected
                                       )
        {
            StreamReader myFileSupportStreamReader = new
                StreamReader(fileSupportFileStream);

            string textLine;
            // The image size is fixed; MemReg_Size * bytesPerAddress must stay within it.
            byte[] finalProgramBytesArray = new byte[5000000];
            long finalProgramBytesArrayIndex = 0;
            byte auxMemoryRegCount;
            long extendedLinearBaseAddress = 0;

            bool endOfFile = false;
            bool checksumError = false;
            // Format find of 0xFF ended file...
            byte i = 0;
            // Every pass prefills the same range, so more regions only repeat the work.
            for (i = 0; i < memoryRegionsDetected; i++)
            {
                finalProgramBytesArrayIndex = 0;
                while (finalProgramBytesArrayIndex < MemReg_Size * bytesPerAddress)
                {
                    // With 2 bytes per address every fourth byte is set to 0x00 and the rest to
                    // 0xFF as the unprogrammed default.
                    if ((bytesPerAddress == 2) &&
                        ((finalProgramBytesArrayIndex + 1) % 4 == 0)) // align 4 bytes and 4...
                        finalProgramBytesArray[finalProgramBytesArrayIndex] = 0x00; // write default PIC 0x0000
                    else
                        finalProgramBytesArray[finalProgramBytesArrayIndex] = 0xFF; // 4bytes or 2bytes align
                    finalProgramBytesArrayIndex++;
                }
            }

            // Reused from here as a count of data bytes stored, not as a write position.
            finalProgramBytesArrayIndex = 0;

            while ((textLine = myFileSupportStreamReader.ReadLine()) != null)
            {
                //Trimmer the EOL extra characters...
                textLine = textLine.Trim();

                if (textLine.Length > 0)
                {
                    // A line without ':' is flagged and not parsed further into the image; the
                    // flag is never cleared, so every later line is skipped too, and the file is
                    // refused at the end.
                    if (textLine[0] != ':')
                        checksumError = true;
                    else
                        textLine = textLine.Substring(1, textLine.Length - 1);

                    long number_of_data_bytes = Sub.StringToHex(
                        textLine.Substring(0, 2));

                    long data_offset_long = Sub.StringToHex(
                        textLine.Substring(2, 4));

                    long type_of_record = Sub.StringToHex(
                        textLine.Substring(6, 2));

                    string data = textLine.Substring(8, Convert.ToInt16(
                        number_of_data_bytes) * 2);

                    long control_checksum_byte = Sub.StringToHex(
                        textLine.Substring(Convert.ToInt16(number_of_data_bytes) * 2 + 8, 2));

                    //Calculations
                    long sum_of_all_bytes = 0;

                    // Sums the count, two address bytes, the type and the data bytes, i.e. count +
                    // 4 bytes.
                    for (int k = 0; k < number_of_data_bytes + 4; k++)
                        sum_of_all_bytes += Sub.StringToHex(textLine.Substring(k * 2, 2));
                    // The checksum is calculated by summing the values of all hexadecimal pairs
                    //  following the start code, and then creating the two's complement
                    // of the result. For example, the checksum of 
                    //  :0300300002337A1E = 03 + 00 + 30 + 00 + 02 + 33 + 7A = E2, 2's 
                    //  complement = 1E.
                    sum_of_all_bytes = -1 * sum_of_all_bytes;
                    // Only the low byte of the negated sum is compared, which gives the two's
                    // complement modulo 256.
                    if ((sum_of_all_bytes & 0xFF) != control_checksum_byte)
                    {
                        checksumError = true;
                    }

                    // After the first bad line, no later record is applied, including the End Of
                    // File record, and the file is refused at the end.
                    if (!checksumError)
                        switch (type_of_record)
                        {
                            case 0: // Data Record
         
                                //Convertdata_offset to 32-bit addressing
                                long new_offset = (extendedLinearBaseAddress << 16) + data_offset_long;

                                for (auxMemoryRegCount = 0; auxMemoryRegCount < memoryRegionsDetected;
                                    auxMemoryRegCount++)
                                {
                                    // HEX addresses are byte addresses, so the region bounds are
                                    // scaled by bytesPerAddress before comparing.
                                    if ((new_offset >= MemReg_Address * bytesPerAddress) &&
                                        (new_offset < (MemReg_Address + MemReg_Size) * bytesPerAddress))
                                    {
                                        for (byte j = 0; j < number_of_data_bytes; j++)
                                        {
                                            finalProgramBytesArray[new_offset - MemReg_Address * bytesPerAddress + j] =
                                                (byte)Sub.StringToHex(data.Substring(j * 2, 2));
                                            finalProgramBytesArrayIndex++;
                                            long finalProgramBytesArraySize = (MemReg_Size + 1) * bytesPerAddress;
                                            // Stops writing once the running byte count reaches
                                            // (MemReg_Size + 1) * bytesPerAddress across all
                                            // records.
                                            if (finalProgramBytesArrayIndex >= finalProgramBytesArraySize)
                                            {
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                                break;
                            case 1: // End Of File Record
                                endOfFile = true;
                                break;
                            case 4: // Extended Linear Address Record
                                // The record's data field is the 16-bit upper address.
                                extendedLinearBaseAddress = Sub.StringToHex(data);
                                break;
                            default:
                                break;
                        }
                }

                // Reading stops at the End Of File record; any lines after it are ignored.
                if (endOfFile)
                    break;
            }

            if (checksumError)
                throw new InvalidDataException("Intel HEX file has a bad line or checksum");

            return finalProgramBytesArray;
        }

    }
}
