using System;
using System.IO;
using System.Windows.Forms;

namespace ObteRia
{
    /// <summary>
    /// Builds the 65-byte HID reports for the bootloader and decodes its query reply.
    /// </summary>
    public class USBCOMMClassBootLoader
    {
        // Reset command:
        public static byte[] GetResetDeviceCommand()
        {
            // 1. Data packet will have 65 bytes
            //    64 bytes of data and 1 byte of leading report number (useless)
            byte[] queryCommand = new byte[65];

            queryCommand[0] = 0x00; // Report ID, which is unused, 
                                    //   but needs to be 0
            queryCommand[1] = 0x08; // command 0x08: RESET DEVICE

            for (uint i = 2; i < 65; i++)
                queryCommand[i] = 0x00; // Set the rest of the packet to zero 
                                        // (mostly RESET applies to the IN report,
                                        //  so this outgoing code is mostly
                                        //  ignored...)

            // 2. return
            return queryCommand;
        }

        // Query command:
        public static byte[] GetQueryDeviceCommand()
        {
            // 1. Data packet will have 65 bytes
            //    64 bytes of data and 1 byte of leading report number (useless)
            byte[] queryCommand = new byte[65];

            queryCommand[0] = 0x00; // Report ID, which is unused, 
                                    //   but needs to be 0
            queryCommand[1] = 0x02; // command 0x02: QUERY DEVICE

            for (uint i = 2; i < 65; i++)
                queryCommand[i] = 0x00; // Set the rest of the packet to zero 
                                        // (don't care about non-valid parameters 
                                        //  for QUERY DEVICE command

            // 2. return
            return queryCommand;
        }


        // Erase command:
        public static byte[] GetEraseDeviceCommand()
        {
            // 1. Data packet will have 65 bytes
            //    64 bytes of data and 1 byte of leading report number (useless)
            byte[] queryCommand = new byte[65];

            queryCommand[0] = 0x00; // Report ID, which is unused, 
                                    //   but needs to be 0
            queryCommand[1] = 0x04; // command 0x04: ERASE DEVICE

            for (uint i = 2; i < 65; i++)
                queryCommand[i] = 0x00; // Set the rest of the packet to zero 
                                        // (don't care about non-valid parameters 
                                        //  for ERASE DEVICE command

            // 2. return
            return queryCommand;
        }

        /// <summary>
        /// Reads a query reply: byte 2 is bytes per packet, byte 4 the region type, bytes 5-8 and
        /// 9-12 the little-endian start address and size. INBuffer needs at least 13 bytes. Always
        /// returns 1.
        /// </summary>
        public static int GetQueryDeviceResults(byte[] INBuffer,
                                            out byte bytesPerPacket,
                                            out byte MemReg_Type,
                                            out long MemReg_Address,
                                            out long MemReg_Size)
        {
            byte[] addressBytes = new byte[4];
            byte[] sizeBytes = new byte[4];

            bytesPerPacket = INBuffer[2];

            MemReg_Type = INBuffer[4];

            addressBytes[0] = INBuffer[5];
            addressBytes[1] = INBuffer[6];
            addressBytes[2] = INBuffer[7];
            addressBytes[3] = INBuffer[8];

            sizeBytes[0] = INBuffer[9];
            sizeBytes[1] = INBuffer[10];
            sizeBytes[2] = INBuffer[11];
            sizeBytes[3] = INBuffer[12];

            // ToInt32 is signed, so a value with the top bit set becomes a negative long.
            MemReg_Address = BitConverter.ToInt32(addressBytes, 0);
            MemReg_Size = BitConverter.ToInt32(sizeBytes, 0);
            return 1;
        }


        /// <summary>
        /// Fills one PROGRAM packet from program_data starting at program_data_index, and returns
        /// the advanced address and index for the next call.
        /// </summary>
        public static byte[] GetProgramPicBuffer(long address,
                                             byte[] program_data,
                                             long program_data_index,
                                             long bytesPerPacket,
                                             byte bytesPerAddress,
                                             long MemReg_Address,
                                             long MemReg_Size,
                                             out byte programming_status,
                                             out long new_address,
                                             out long new_program_data_index)
        {
            // 1. Data packet will have 65 bytes
            //    64 bytes of data and 1 byte of leading report number (useless)
            byte[] buffer = new byte[65];
            // Set by GetBytes below, which yields 8 bytes for a long; only the low 4 go into the
            // packet.
            byte[] addressBytes;

            // Counts the bytes placed for the current device address, from 1 to bytesPerAddress.
            byte packetDataWriteCount = 1;
            byte PROGRAM_COMMAND = 0x05;
            byte END_PROGRAM_COMMAND = 0x06;
            // Stays true only while every byte seen is 0xFF (with the exception below), which
            // tells the caller the packet holds nothing to program.
            bool paddingFlag = true;
            bool endFile = false;
            byte i;

            programming_status = 0;

            buffer[0] = 0;              // Not needed: HID Report ID for RESUBMITTED PROGRAM packet
            buffer[1] = PROGRAM_COMMAND;//0x05: COMMAND FOR PROGRAMMING, can be modified later to signal
            // End of File

            addressBytes = BitConverter.GetBytes(address);
            buffer[2] = addressBytes[0];
            buffer[3] = addressBytes[1];
            buffer[4] = addressBytes[2];
            buffer[5] = addressBytes[3];

            for (i = 6; i < 65; i++) // Set the rest of the packet to zero, so programmer will not find
                buffer[i] = 0x00;   //   unecessary data because it still uses the local unchanged
            // buffer
            //===================== Management 


            for (i = 0; i < bytesPerPacket; i++)
            {
                // Data is written from byte 9, leaving bytes 7 and 8 zero after the address and
                // the count at byte 6.
                buffer[9 + i] = program_data[program_data_index];
                program_data_index++;

                //3.  To avoid trying to program a hole. Write anyway to last address...
                if (program_data[program_data_index - 1] != 0xFF)
                    if (bytesPerAddress != 2 || address % 2 == 0 || packetDataWriteCount != 2)
                        paddingFlag = false;
                // 4. actualy address++ will be performed during 2 bytes packet
                if (packetDataWriteCount == bytesPerAddress)
                {
                    // The address advances once per bytesPerAddress bytes, so with 2 bytes per
                    // address it moves every second byte.
                    address++;
                    packetDataWriteCount = 1;
                }
                else
                    packetDataWriteCount++;

                //3.  End of File management

                if (address >= MemReg_Address + MemReg_Size)
                {
                    // Counts the byte just written, since break skips the loop's own increment.
                    i++;// to include the data written now
                    // Moves the short final packet to the end of the 64-byte payload and zeroes
                    // the front, so the data sits right-aligned before bytes that hold the header.
                    for (byte j = 0; j < 56; j++)
                    {
                        if (j < i)
                            buffer[65 - j - 1] = buffer[i + 65 - bytesPerPacket - j - 1];
                        else
                            buffer[65 - j - 1] = 0x00;
                    }
                    endFile = true;
                    break;
                }
            }

            // Byte 6 carries how many data bytes this packet holds.
            buffer[6] = i;

            if (!paddingFlag)
            {
                if (endFile)
                {
                    // The packet that reaches the end of the region is sent as END PROGRAM, and
                    // status 0xFF tells the caller to stop.
                    buffer[1] = END_PROGRAM_COMMAND;
                    programming_status = 0xFF;
                }
                new_address = address;
                new_program_data_index = program_data_index;
                return buffer;
            }
            else
            {// FLAG TO LOOP AND RESEND THIS PACKET: This happens when you force 4bytes
                //                                   writes and for a bytesPerAddress = 2, you
                //                                   don't end with a 0x...FFFF, 0x...0000 or
                //                                   0x...AAAA addresses... example: 0x...ABCD
                programming_status = 1;
                // Status 1 with the advanced address and index lets the caller skip this packet.
                new_address = address;
                new_program_data_index = program_data_index;
                return buffer;
            }
        }

    }
}
