/*
 * Builds fixed 65-byte command packets for a USB-attached device and decodes the 65-byte replies
 * it sends back, holding no state between calls. Every builder leaves [0] at 0X00, puts a command
 * code in [1], places any arguments from [2] on, and pads the remaining bytes with 0X00 or 0XFF.
 * Most decoders first check that reply byte [1] echoes their own code; on a mismatch they return a
 * failure value and fill every out parameter with a placeholder. The usual flow is to build a
 * packet, send it, read the reply, and pass it to the decoder for the same code. Multi-packet file
 * reads keep their progress in the caller, which passes the line count, page count, accumulated
 * text and partial line into each call and gets the updated values back.
 */
using System;
using System.Collections.Generic;
using System.Text;



namespace DLV40_USER_USB
{
    /// <summary>
    /// All members are static and share no fields, so each call allocates and returns its own
    /// buffers; callers may keep or change returned arrays without affecting later calls.
    /// </summary>
    public class USBCOMMClass
    {



        /// <summary>
        /// The fill byte differs between commands: reset, query, erase and the discharge-setup
        /// query pad bytes 2 to 64 with 0X00, while most other builders pad with 0XFF. When using
        /// one builder as a template for a new one, keep the fill byte of the command being copied.
        /// </summary>
        static public Byte[] GetResetDeviceCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] RESET Device
            CommandBuffer[1] = 0X08;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0X00;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// The reply to this packet is read by GetQueryDeviceResults, which does not check the echo
        /// byte, so the caller must make sure the buffer it passes is the reply to this query.
        /// </summary>
        static public Byte[] GetQueryDeviceCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY Device
            CommandBuffer[1] = 0X02;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0X00;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// The firmware query pads with 0XFF. Its reply is decoded by
        /// GetQueryDeviceFirmwareResults, which reads [3] to [9] without checking [1].
        /// </summary>
        static public Byte[] GetQueryDeviceFirmwareCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY Firmware
            CommandBuffer[1] = 0X37;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        static public Byte[] GetBeepCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] Beep
            CommandBuffer[1] = 0X80;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }






        static public Byte[] Get_DLV60_Miwi_Info_Command()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY MIWI STUFF
            CommandBuffer[1] = 0X9F;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Layout of a matching reply: [2] and [3] are the PAN ID bytes in received order, [4] is
        /// the channel, [5] to [12] are an 8-byte address, [13] is a node ID byte, and [14] is the
        /// connection count. On a match it returns 1. On any other code it returns 0 with every
        /// byte output set to 0XFF and the connection count set to 0, so callers should test the
        /// return value rather than the outputs.
        /// </summary>
        static public Int32 Get_DLV60_Miwi_Info_Result(Byte[] INBuffer, out Byte[] PANID, out Int32 DLV60_channel, out Byte[] DLV60_address, out Byte DLV60_addnodeID, out Int32 DLV60_num_connections)
        {
            // Fresh arrays are allocated on each call and handed out through the out parameters,
            // so a result kept from an earlier call is never overwritten by a later one.
            Byte[] PANID_temp = new Byte[2];
            Byte[] DLV60_address_temp = new Byte[8];

            if (INBuffer[1] == 0X9F)
            {
                // [1] QUERY MIWI STUFF
                PANID_temp[0] = INBuffer[2];
                PANID_temp[1] = INBuffer[3];
                PANID = PANID_temp;
                DLV60_channel = INBuffer[4];
                DLV60_address_temp[0] = INBuffer[5];
                DLV60_address_temp[1] = INBuffer[6];
                DLV60_address_temp[2] = INBuffer[7];
                DLV60_address_temp[3] = INBuffer[8];
                DLV60_address_temp[4] = INBuffer[9];
                DLV60_address_temp[5] = INBuffer[10];
                DLV60_address_temp[6] = INBuffer[11];
                DLV60_address_temp[7] = INBuffer[12];
                DLV60_address = DLV60_address_temp;
                DLV60_addnodeID = INBuffer[13];
                DLV60_num_connections = INBuffer[14];
                return (1);
            }
            else
            {

                PANID_temp[0] = 0XFF;
                PANID_temp[1] = 0XFF;
                PANID = PANID_temp;
                DLV60_channel = 0XFF;
                DLV60_address_temp[0] = 0XFF;
                DLV60_address_temp[1] = 0XFF;
                DLV60_address_temp[2] = 0XFF;
                DLV60_address_temp[3] = 0XFF;
                DLV60_address_temp[4] = 0XFF;
                DLV60_address_temp[5] = 0XFF;
                DLV60_address_temp[6] = 0XFF;
                DLV60_address_temp[7] = 0XFF;
                DLV60_address = DLV60_address_temp;
                DLV60_addnodeID = 0XFF;
                DLV60_num_connections = 0;
                return (0);
            }
        }


        /// <summary>
        /// The single argument goes in [2]. The reply uses code 0XA0 and is read by
        /// Get_One_Module_Miwi_Info_Result.
        /// </summary>
        static public Byte[] Get_One_Module_Miwi_Info_Command(Byte Module_ID)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY MIWI STUFF
            CommandBuffer[1] = 0XA0;

            CommandBuffer[2] = Module_ID;


            for (uint i = 3; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Uses the same byte layout as Get_DLV60_Miwi_Info_Result, from [2] to [13], with no
        /// connection count. A reply with any code other than 0XA0 gives 0 and all-0XFF outputs.
        /// </summary>
        static public Int32 Get_One_Module_Miwi_Info_Result(Byte[] INBuffer, out Byte[] PANID, out Int32 Module_channel, out Byte[] Module_address, out Byte Module_addnodeID)
        {
            Byte[] PANID_temp = new Byte[2];
            Byte[] Module_address_temp = new Byte[8];

            if (INBuffer[1] == 0XA0)
            {
                // [1] QUERY MIWI STUFF
                PANID_temp[0] = INBuffer[2];
                PANID_temp[1] = INBuffer[3];
                PANID = PANID_temp;
                Module_channel = INBuffer[4];
                Module_address_temp[0] = INBuffer[5];
                Module_address_temp[1] = INBuffer[6];
                Module_address_temp[2] = INBuffer[7];
                Module_address_temp[3] = INBuffer[8];
                Module_address_temp[4] = INBuffer[9];
                Module_address_temp[5] = INBuffer[10];
                Module_address_temp[6] = INBuffer[11];
                Module_address_temp[7] = INBuffer[12];
                Module_address = Module_address_temp;
                Module_addnodeID = INBuffer[13];
                return (1);
            }
            else
            {

                PANID_temp[0] = 0XFF;
                PANID_temp[1] = 0XFF;
                PANID = PANID_temp;
                Module_channel = 0XFF;
                Module_address_temp[0] = 0XFF;
                Module_address_temp[1] = 0XFF;
                Module_address_temp[2] = 0XFF;
                Module_address_temp[3] = 0XFF;
                Module_address_temp[4] = 0XFF;
                Module_address_temp[5] = 0XFF;
                Module_address_temp[6] = 0XFF;
                Module_address_temp[7] = 0XFF;
                Module_address = Module_address_temp;
                Module_addnodeID = 0XFF;
                return (0);
            }
        }






        /// <summary>
        /// Module_ID goes in [2]. The reply, code 0XA2, carries the updated connection table and is
        /// decoded by Get_Remove_Module_from_Connection_Table_Result.
        /// </summary>
        static public Byte[] Get_Remove_Module_from_Connection_Table_Command(Byte Module_ID)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] REMOVE MODULE FROM CONNECTION TABLE
            CommandBuffer[1] = 0XA2;

            CommandBuffer[2] = Module_ID;


            for (uint i = 3; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Returns the count in [2] and a table of exactly 20 bytes. The first min(count, 20)
        /// entries come from [3] onward, and the rest are 0XFF. For example, [2]=3 gives table
        /// [3],[4],[5] followed by seventeen 0XFF and a return of 3. A count above 20 is returned
        /// as-is, but only 20 entries are copied. A return of -1 means the echo byte did not match,
        /// so 0 is a valid empty table.
        /// </summary>
        static public Int32 Get_Remove_Module_from_Connection_Table_Result(Byte[] INBuffer, out Byte[] module_connection_table)
        {
            Int32 i = 0;
            Int32 num_actives = 0;

            Byte[] moduletable = new Byte[20];


            if (INBuffer[1] == 0XA2)
            {
                // [1] Module connection table
                num_actives = INBuffer[2];
                for (i = 0; i < 20; i++)
                {
                    if (i < num_actives)
                    {
                        moduletable[i] = INBuffer[3 + i];
                    }
                    else
                    {
                        moduletable[i] = 0XFF;
                    }
                }
                module_connection_table = moduletable;
                return (num_actives);

            }
            else
            {
                for (i = 0; i < 20; i++)
                {
                    moduletable[i] = 0XFF;
                }
                module_connection_table = moduletable;
                return (-1);
            }

        }

        /// <summary>
        /// Takes no arguments. The reply, code 0XA3, is decoded by
        /// GetAllActiveModulesfromDLV60_Result.
        /// </summary>
        static public Byte[] GetAllActiveModulesfromDLV60_Command()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] Get ALL Active Modules through USB commands
            CommandBuffer[1] = 0XA3;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Reads [2] entries, at most 20, from [3] on and skips 0XFF entries. Skipped entries leave a
        /// 0XFF gap at the same index, so the table is not packed, and num_active_modules counts
        /// only real IDs.
        /// </summary>
        static public Int32 GetAllActiveModulesfromDLV60_Result(Byte[] INBuffer, out Byte[] active_module_table, out Int32 num_active_modules)
        {
            Int32 i;
            Byte[] moduletable = new Byte[20];

            for (i = 0; i < 20; i++)
            {
                moduletable[i] = 0XFF;
            }
            num_active_modules = 0;

            if (INBuffer[1] == 0XA3)
            {
                // [1] Get ALL Active Modules through USB commands
                for (i = 0; i < INBuffer[2] && i < 20; i++)
                {
                    // The i < 20 bound in the loop condition keeps reads within [3] to [22] even
                    // when [2] reports more entries.
                    if (INBuffer[3 + i] != 0XFF)
                    {
                        moduletable[i] = INBuffer[3 + i];
                        num_active_modules = num_active_modules + 1;
                    }
                }
                active_module_table = moduletable;
                return (1);

            }
            else
            {

                for (i = 0; i < 20; i++)
                {
                    moduletable[i] = 0XFF;
                }
                active_module_table = moduletable;
                return (-1);
            }

        }

        /// <summary>
        /// The reply to this packet is parsed by Get_Update_Connection_Table_Result using the same
        /// count-plus-20-entry table layout as the remove command.
        /// </summary>
        static public Byte[] Get_Update_Connection_Table_Command()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] UPDATE CONNECTION TABLE
            CommandBuffer[1] = 0XA1;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Parses the table the same way as Get_Remove_Module_from_Connection_Table_Result, keyed
        /// to 0XA1. A matching reply with count 0 returns 0 and a table of twenty 0XFF. A code
        /// mismatch falls through to the -1 path.
        /// </summary>
        static public Int32 Get_Update_Connection_Table_Result(Byte[] INBuffer, out Byte[] module_connection_table)
        {
            Int32 i = 0;
            Int32 num_actives = 0;
            Byte[] moduletable = new Byte[20];

            if (INBuffer[1] == 0XA1)
            {
                // [1] Module connection table
                num_actives = INBuffer[2];
                for (i = 0; i < 20; i++)
                {
                    if (i < num_actives)
                    {
                        moduletable[i] = INBuffer[3 + i];
                    }
                    else
                    {
                        moduletable[i] = 0XFF;
                    }
                }
                module_connection_table = moduletable;
                return (num_actives);

            }
            for (i = 0; i < 20; i++)
            {
                moduletable[i] = 0XFF;
            }
            module_connection_table = moduletable;
            return (-1);

        }




        static public Byte[] Get_Num_Connected_Modules_Command()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] Get number of connected modules
            CommandBuffer[1] = 0X9B;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Parses the table the same way again, keyed to 0X9B. The return value is the count byte
        /// [2], which may exceed the 20 entries kept in the table.
        /// </summary>
        static public Int32 Get_Num_Connected_Modules_Result(Byte[] INBuffer, out Byte[] module_connection_table)
        {
            Int32 i;
            Int32 num_actives = 0;
            Byte[] moduletable = new Byte[20];

            if (INBuffer[1] == 0X9B)
            {
                // [1] Module connection table
                num_actives = INBuffer[2];
                for (i = 0; i < 20; i++)
                {
                    if (i < num_actives)
                    {
                        moduletable[i] = INBuffer[3 + i];
                    }
                    else
                    {
                        moduletable[i] = 0XFF;
                    }
                }
                module_connection_table = moduletable;
                return (num_actives);

            }

            for (i = 0; i < 20; i++)
            {
                moduletable[i] = 0XFF;
            }
            module_connection_table = moduletable;
            return (-1);


        }




        /// <summary>
        /// This poll's reply code, 0X9C, is also the code that the GetUnicastMessageResult_*
        /// decoders accept. Unicast data replies therefore arrive through the same reply channel as
        /// this poll.
        /// </summary>
        static public Byte[] GetIfModuleButtonsPushed()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY Check if module buttons are pushed
            CommandBuffer[1] = 0X9C;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }


        /// <summary>
        /// Maps status byte [2] values 0 to 3 directly to returns 0 to 3. Any other status returns
        /// -1, and a reply whose [1] is not 0X9C returns -2, so negative values are errors and 0 to
        /// 3 are valid states.
        /// </summary>
        static public Int32 GetIfModuleButtonsPushedResult(Byte[] INBuffer, out Byte Unicast_Last_address)
        {
            if (INBuffer[1] == 0X9C)
            {

                // The address is taken from [3] before the status is examined, so it is set even
                // when the method returns -1. It is 0XFF only in the -2 case.
                Unicast_Last_address = INBuffer[3];
                if (INBuffer[2] == 0X00)
                {
                    return (0);
                }
                else if (INBuffer[2] == 0X01)
                {
                    return (1);
                }
                else if (INBuffer[2] == 0X02)
                {
                    return (2);
                }
                else if (INBuffer[2] == 0X03)
                {
                    return (3);
                }
                else
                {
                    return (-1);
                }


            }
            else
            {
                Unicast_Last_address = 0XFF;
                return (-2);
            }
        }





        /// <summary>
        /// Carries no arguments beyond the code. The device's reply is judged by
        /// SendBroadcastMessageResult.
        /// </summary>
        static public Byte[] SendBroadcastMessage()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] SEND BROADCAST MESSAGE
            CommandBuffer[1] = 0X9D;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }


        /// <summary>
        /// Status [2] 0X00 returns 0 and 0XFF returns 1. Any other status gives -1, and a wrong
        /// echo byte gives -2.
        /// </summary>
        static public Int32 SendBroadcastMessageResult(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X9D)
            {

                if (INBuffer[2] == 0X00)
                {
                    return (0);
                }
                else if (INBuffer[2] == 0XFF)
                {
                    return (1);
                }

                else
                {
                    return (-1);
                }


            }

            return (-2);

        }



        /// <summary>
        /// tx_payload[0] is treated as a payload length, and the packet copies tx_payload[0]
        /// through tx_payload[length] into [3] onward. Bytes after that are 0XFF. tx_payload must
        /// therefore hold at least length+1 bytes, and at most 62 bytes fit into [3] to [64].
        /// </summary>
        static public Byte[] SendUnicastMessage(Byte Module_ID, Byte[] tx_payload)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] FACTORY TEST Send Unicast
            CommandBuffer[1] = 0X9E;

            CommandBuffer[2] = Module_ID;

            for (int j = 3; j < 65; j++)
            {
                // Because j - 4 is -1 at j=3, the condition is always true there, so the length
                // byte itself always lands in [3]. For example, a length of 3 copies
                // tx_payload[0..3] into [3] to [6] and pads from [7].
                if (tx_payload[0] > (j - 4))
                {
                    CommandBuffer[j] = tx_payload[j - 3];
                }
                else
                {
                    CommandBuffer[j] = 0XFF;
                }

            }

            return (CommandBuffer);

        }


        /// <summary>
        /// Returns true only for echo 0X9E with status 0XFF. Status 0X00, any other status and a
        /// wrong echo all collapse to false, so callers cannot tell these failures apart.
        /// </summary>
        static public Boolean SendUnicastMessageResult(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X9E)
            {

                if (INBuffer[2] == 0X00)
                {
                    return (false);
                }
                else if (INBuffer[2] == 0XFF)
                {
                    return (true);
                }

                else
                {
                    return (false);
                }


            }
            else
            {
                return (false);
            }


        }







        /// <summary>
        /// Accepts a reply only when [1] is 0X9C and [2] is 0X02, which is the same code and status
        /// value used by the button poll. Mod_ID_Reply is -1 for a wrong status and -2 for a wrong
        /// echo, so a negative value tells which check failed.
        /// </summary>
        static public Boolean GetUnicastMessageResult_Identify(Byte[] INBuffer, out Int32 Mod_ID_Reply)
        {
            if (INBuffer[1] == 0X9C)
            {

                if (INBuffer[2] == 0X02)
                {
                    Mod_ID_Reply = INBuffer[3];
                    return (true);
                }
                else
                {
                    Mod_ID_Reply = -1;
                    return (false);
                }


            }
            else
            {
                Mod_ID_Reply = -2;
                return (false);
            }


        }

        /// <summary>
        /// Decodes 12 big-endian 16-bit values from [5] to [28], two bytes per value, with the
        /// module ID in [3]. On either failure every element is -20001, which is below any value
        /// two bytes can produce (0 to 65535), so it cannot be mistaken for a reading.
        /// </summary>
        static public Boolean GetUnicastMessageResult_AllVoltages(Byte[] INBuffer, out Int32 Mod_ID_Reply, out Int32[] Mod_Cell_V)
        {
            Int32[] output_mod_cell_v = new Int32[12];

            if (INBuffer[1] == 0X9C)
            {

                if (INBuffer[2] == 0X02)
                {
                    Mod_ID_Reply = INBuffer[3];
                    Int32 j = 0;
                    for (int i = 0; i < 12; i++)
                    {
                        // For example, [5]=0X01 and [6]=0X2C give 1*256+44 = 300. j advances by 2,
                        // so the last value reads [27] and [28].
                        output_mod_cell_v[i] = INBuffer[j + 5] * 256 + INBuffer[j + 6];
                        j = j + 2;
                    }
                    Mod_Cell_V = output_mod_cell_v;
                    return (true);
                }
                else
                {
                    Mod_ID_Reply = -1;
                    for (int i = 0; i < 12; i++)
                    {
                        output_mod_cell_v[i] = -20001;
                    }
                    Mod_Cell_V = output_mod_cell_v;

                    return (false);
                }


            }
            else
            {
                Mod_ID_Reply = -2;
                for (int i = 0; i < 12; i++)
                {
                    output_mod_cell_v[i] = -20001;
                }
                Mod_Cell_V = output_mod_cell_v;
                return (false);
            }


        }



        /// <summary>
        /// Reads one big-endian 16-bit value from [5] and [6], with the same acceptance checks and
        /// the same -1/-2 ID and -20001 sentinels as the voltage decoder.
        /// </summary>
        static public Boolean GetUnicastMessageResult_LoadCurrent(Byte[] INBuffer, out Int32 Mod_ID_Reply, out Int32 Load_I)
        {
            if (INBuffer[1] == 0X9C)
            {

                if (INBuffer[2] == 0X02)
                {
                    Mod_ID_Reply = INBuffer[3];
                    Load_I = INBuffer[5] * 256 + INBuffer[6];


                    return (true);
                }
                else
                {
                    Mod_ID_Reply = -1;
                    Load_I = -20001;
                    return (false);
                }


            }
            else
            {
                Mod_ID_Reply = -2;
                Load_I = -20001;
                return (false);
            }


        }

        /// <summary>
        /// Uses the same layout and failure values as GetUnicastMessageResult_LoadCurrent, keyed to
        /// 0X9C with status 0X02. Only the meaning of the 16-bit value differs.
        /// </summary>
        static public Boolean GetUnicastMessageResult_AmbTemp(Byte[] INBuffer, out Int32 Mod_ID_Reply, out Int32 Amb_Temp)
        {


            if (INBuffer[1] == 0X9C)
            {

                if (INBuffer[2] == 0X02)
                {
                    Mod_ID_Reply = INBuffer[3];
                    Amb_Temp = INBuffer[5] * 256 + INBuffer[6];

                    return (true);
                }
                else
                {
                    Mod_ID_Reply = -1;
                    Amb_Temp = -20001;
                    return (false);
                }


            }
            else
            {
                Mod_ID_Reply = -2;
                Amb_Temp = -20001;
                return (false);
            }


        }





        /// <summary>
        /// Pads with 0XFF and carries no argument. No decoder in this class reads a reply for this
        /// code.
        /// </summary>
        static public Byte[] EnterBootloaderModeCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] Re-Enter Bootloader Major
            CommandBuffer[1] = 0X88;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }




        /// <summary>
        /// Sends the first two characters of each string as single bytes in year, month, day, hour,
        /// minute order at [2] to [11]. Each string must hold at least two characters or indexing
        /// throws. For example, minute "05" puts 0X30 and 0X35 in [10] and [11].
        /// </summary>
        static public Byte[] SendDateTime(string year, string month, string day, string hour, string minute)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY SEND DATE AND TIME
            CommandBuffer[1] = 0X82;


            CommandBuffer[2] = (byte)year[0];
            CommandBuffer[3] = (byte)year[1];
            CommandBuffer[4] = (byte)month[0];
            CommandBuffer[5] = (byte)month[1];
            CommandBuffer[6] = (byte)day[0];
            CommandBuffer[7] = (byte)day[1];
            CommandBuffer[8] = (byte)hour[0];
            CommandBuffer[9] = (byte)hour[1];
            CommandBuffer[10] = (byte)minute[0];
            CommandBuffer[11] = (byte)minute[1];





            for (uint i = 12; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }


        /// <summary>
        /// Only the echo byte is checked; no date or time data is read back. GetDateTimeResults
        /// must be called after a GetDateTimeCommand to see what the device stored.
        /// </summary>
        static public Int32 SetDateTimeConfirmation(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X82)
            {
                return (1);
            }
            else
            {
                // error condition
                return (0);
            }
        }




        static public Byte[] GetDateTimeCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] QUERY OF DATE AND TIME
            CommandBuffer[1] = 0X83;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Decodes five two-character ASCII fields from [2] to [11], in the same order SendDateTime
        /// writes them, so a value sent and then read back round-trips as the same pairs.
        /// </summary>
        static public Int32 GetDateTimeResults(Byte[] INBuffer, out String year, out String month, out String day, out String hour, out String minute, out String date_str, out String time_str)
        {
            Byte[] ascii_temp = new Byte[2];
            ASCIIEncoding ascii = new ASCIIEncoding();
            date_str = "";
            time_str = "";

            if (INBuffer[1] == 0X83)
            {
                ascii_temp[0] = INBuffer[2];
                ascii_temp[1] = INBuffer[3];
                year = ascii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[4];
                ascii_temp[1] = INBuffer[5];
                month = ascii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[6];
                ascii_temp[1] = INBuffer[7];
                day = ascii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[8];
                ascii_temp[1] = INBuffer[9];
                hour = ascii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[10];
                ascii_temp[1] = INBuffer[11];
                minute = ascii.GetString(ascii_temp);

                // The composed strings put month first, so fields "24","03","15" for year, month
                // and day give "03/15/24". The time string is hour and minute joined by a colon.
                date_str = month + "/" + day + "/" + year;

                time_str = hour + ":" + minute;

                return (1);
            }
            else
            {
                // On a wrong echo the outputs are fixed placeholder values rather than empty
                // strings, so display code always gets well-formed text. The 0 return is the only
                // sign that these are not real readings.
                year = "00";
                month = "01";
                day = "01";
                hour = "00";
                minute = "00";
                date_str = "01/01/00";
                time_str = "00:00";
                return (0);
            }
        }






        /// <summary>
        /// Byte [2] is fixed at 0X00 and newmode is cast to a byte in [3]. The reply is checked by
        /// Set_DeviceModeResults, which looks only at the echo byte.
        /// </summary>
        static public Byte[] Set_DeviceModeCommand(Int32 newmode)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [47] Set DLV4X DLV Registration Class
            CommandBuffer[1] = 0X94;

            CommandBuffer[2] = 0X00;

            CommandBuffer[3] = (byte)newmode;


            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        static public Int32 Set_DeviceModeResults(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X94)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }




        static public Byte[] Get_DeviceTypeAndModeCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [47] QUERY DLV4X DLV Registration Class
            CommandBuffer[1] = 0X93;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        /// <summary>
        /// On a match it reads six ASCII bytes from [6] to [11] as the type string and [17] as the
        /// mode, skipping the bytes in between. On a wrong echo, DeviceMode is -1, which no byte
        /// value can produce.
        /// </summary>
        static public Int32 Get_DeviceTypeAndModeResults(Byte[] INBuffer, out String DeviceType, out Int32 DeviceMode)
        {
            Byte[] ascii_temp = new Byte[6];
            ASCIIEncoding ascii = new ASCIIEncoding();

            if (INBuffer[1] == 0X93)
            {
                ascii_temp[0] = INBuffer[6];
                ascii_temp[1] = INBuffer[7];
                ascii_temp[2] = INBuffer[8];
                ascii_temp[3] = INBuffer[9];
                ascii_temp[4] = INBuffer[10];
                ascii_temp[5] = INBuffer[11];
                DeviceType = ascii.GetString(ascii_temp);
                DeviceMode = INBuffer[17];
                return (1);
            }
            else
            {
                DeviceMode = -1;
                DeviceType = "";
                return (0);
            }
        }





        /// <summary>
        /// Splits the caller's index into a group byte and an index within that group. Values below
        /// 8 give group 0 with the index unchanged, and everything else gives group 1 with 8
        /// subtracted. For example, 10 gives group 1, index 2.
        /// </summary>
        static public Byte[] GetOneStringLimitsCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRINGS LIMITS
            CommandBuffer[1] = 0X81;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Uses a three-way split: below 8 gives group 0 with the same index, 8 to 35 gives group 1
        /// with 8 subtracted, and 36 or more gives group 0 with 8 subtracted. For example, 40 gives
        /// group 0, index 32. GetOneStrStatsCommand and GetOneUSBData_FileCommand use this same
        /// mapping.
        /// </summary>
        static public Byte[] GetOneStringInfoCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else if (String_ID_int < 36)
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }
            else
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRING INFO
            CommandBuffer[1] = 0X84;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        /// <summary>
        /// Does not split the index into groups: [2] is always 0X01 and the raw index goes in [3].
        /// </summary>
        static public Byte[] GetOneDischargeStringInfoCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = (Byte)(String_ID_int);

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE DISCHARGE STRING INFO
            CommandBuffer[1] = 0X97;
            CommandBuffer[2] = 0X01;
            CommandBuffer[3] = String_ID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Reads [3] as a type flag and a little-endian 16-bit reading count from [4] and [5]. The
        /// type decides which text fields are real, and the others are filled with dash
        /// placeholders. Returns 1 on echo 0X97 and 0 otherwise.
        /// </summary>
        static public Int32 GetCVRDischargeStringInfoResults(Byte[] INBuffer, out Int32 num_Readings_int, out String dateofteststart, out String timeofteststart, out String timeoflastdischarge)
        {
            Byte[] ascii_temp_d = new Byte[8];
            Byte[] ascii_temp_t = new Byte[5];
            Byte[] ascii_temp_l = new Byte[8];
            ASCIIEncoding ascii = new ASCIIEncoding();

            if (INBuffer[1] == 0X97)
            {
                Byte type = INBuffer[3];
                // For example, [4]=0X10 and [5]=0X01 give 16 + 256*1 = 272 readings.
                num_Readings_int = INBuffer[4] + 256 * INBuffer[5];

                // A nonzero type reads an eight-character field from [22] to [29] and sets the
                // start fields to placeholders. Type 0 reads an eight-character date from [6] to
                // [13] and a five-character time from [16] to [20], skipping [14] and [15].
                if (type > 0)
                {
                    dateofteststart = "--/--/--";
                    timeofteststart = "--:--";

                    ascii_temp_l[0] = INBuffer[22];
                    ascii_temp_l[1] = INBuffer[23];
                    ascii_temp_l[2] = INBuffer[24];
                    ascii_temp_l[3] = INBuffer[25];
                    ascii_temp_l[4] = INBuffer[26];
                    ascii_temp_l[5] = INBuffer[27];
                    ascii_temp_l[6] = INBuffer[28];
                    ascii_temp_l[7] = INBuffer[29];
                    timeoflastdischarge = ascii.GetString(ascii_temp_l);
                }
                else
                {


                    ascii_temp_d[0] = INBuffer[6];
                    ascii_temp_d[1] = INBuffer[7];
                    ascii_temp_d[2] = INBuffer[8];
                    ascii_temp_d[3] = INBuffer[9];
                    ascii_temp_d[4] = INBuffer[10];
                    ascii_temp_d[5] = INBuffer[11];
                    ascii_temp_d[6] = INBuffer[12];
                    ascii_temp_d[7] = INBuffer[13];
                    dateofteststart = ascii.GetString(ascii_temp_d);
                    ascii_temp_t[0] = INBuffer[16];
                    ascii_temp_t[1] = INBuffer[17];
                    ascii_temp_t[2] = INBuffer[18];
                    ascii_temp_t[3] = INBuffer[19];
                    ascii_temp_t[4] = INBuffer[20];
                    timeofteststart = ascii.GetString(ascii_temp_t);
                    timeoflastdischarge = "--:--:--";
                }

                return (1);
            }
            else
            {
                num_Readings_int = 0;
                dateofteststart = "";
                timeofteststart = "";
                timeoflastdischarge = "";
                return (0);
            }
        }





        /// <summary>
        /// Decodes the reply to GetOneStringInfoCommand (0X84). It uses the same count, date and
        /// time positions as the type-0 branch of GetCVRDischargeStringInfoResults.
        /// </summary>
        static public Int32 GetCVRStringInfoResults(Byte[] INBuffer, out Int32 num_Readings_int, out String dateoflastreading, out String timeoflastreading)
        {
            Byte[] ascii_temp_d = new Byte[8];
            Byte[] ascii_temp_t = new Byte[5];
            ASCIIEncoding ascii = new ASCIIEncoding();

            if (INBuffer[1] == 0X84)
            {
                num_Readings_int = INBuffer[4] + 256 * INBuffer[5];

                ascii_temp_d[0] = INBuffer[6];
                ascii_temp_d[1] = INBuffer[7];
                ascii_temp_d[2] = INBuffer[8];
                ascii_temp_d[3] = INBuffer[9];
                ascii_temp_d[4] = INBuffer[10];
                ascii_temp_d[5] = INBuffer[11];
                ascii_temp_d[6] = INBuffer[12];
                ascii_temp_d[7] = INBuffer[13];
                dateoflastreading = ascii.GetString(ascii_temp_d);
                ascii_temp_t[0] = INBuffer[16];
                ascii_temp_t[1] = INBuffer[17];
                ascii_temp_t[2] = INBuffer[18];
                ascii_temp_t[3] = INBuffer[19];
                ascii_temp_t[4] = INBuffer[20];
                timeoflastreading = ascii.GetString(ascii_temp_t);


                return (1);
            }
            else
            {
                num_Readings_int = 0;
                dateoflastreading = "";
                timeoflastreading = "";
                return (0);
            }
        }


        /// <summary>
        /// Uses the same three-way index mapping as GetOneStringInfoCommand. The reply, code 0X87,
        /// is decoded by GetOneStringStatsResults.
        /// </summary>
        static public Byte[] GetOneStrStatsCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else if (String_ID_int < 36)
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }
            else
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRING STATS
            CommandBuffer[1] = 0X87;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }




        /// <summary>
        /// Byte [2] selects the layout. When it is 1, only the six voltage fields are filled and
        /// the others are empty. For any other value, the five specific-gravity and five
        /// temperature fields are filled and the voltage fields are empty. Every field passes
        /// through CleanString, so a zero byte inside a field shortens it.
        /// </summary>
        static public Int32 GetOneStringStatsResults(Byte[] INBuffer,
                                                        out String V_max_value, out String V_max_cellnum, out String V_min_value, out String V_min_cellnum, out String V_avg, out String V_sum,
                                                        out String SG_max_value, out String SG_max_cellnum, out String SG_min_value, out String SG_min_cellnum, out String SG_avg,
                                                        out String T_max_value, out String T_max_cellnum, out String T_min_value, out String T_min_cellnum, out String T_avg
                                                    )
        {
            // One 8-byte scratch buffer is reused for every field. This works because each field
            // writes a zero at its own length and CleanString stops at the first zero, so bytes
            // left over from a longer earlier field are never read.
            Byte[] ascii_temp = new Byte[8];


            string s;
            Byte iVSG;
            System.Text.ASCIIEncoding vAscii = new System.Text.ASCIIEncoding();



            if (INBuffer[1] == 0X87)
            {
                iVSG = INBuffer[2];

                if (iVSG == 1)
                {
                    // Seven bytes are copied, but index 6 is then zeroed, so each value keeps six
                    // characters. In effect the voltage layout is max at [4..9], its cell at
                    // [10..12], min at [13..18], its cell at [19..21], average at [22..27] and sum
                    // at [28..32].
                    for (int i = 0; i < 7; i++)
                        ascii_temp[i] = INBuffer[4 + i];
                    ascii_temp[6] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_max_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[10 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_max_cellnum = CleanString(s);

                    for (int i = 0; i < 7; i++)
                        ascii_temp[i] = INBuffer[13 + i];
                    ascii_temp[6] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_min_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[19 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_min_cellnum = CleanString(s);

                    for (int i = 0; i < 7; i++)
                        ascii_temp[i] = INBuffer[22 + i];
                    ascii_temp[6] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_avg = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[28 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    V_sum = CleanString(s);

                    SG_max_value = "";
                    SG_max_cellnum = "";
                    SG_min_value = "";
                    SG_min_cellnum = "";
                    SG_avg = "";

                    T_max_value = "";
                    T_max_cellnum = "";
                    T_min_value = "";
                    T_min_cellnum = "";
                    T_avg = "";






                }
                else
                {



                    // In this layout the effective fields are five characters for values and three
                    // for cell numbers: SG max [4..8] and cell [9..11], min [12..16] and cell
                    // [17..19], average [20..24], temperature max [25..29] and cell [30..32], min
                    // [33..37] and cell [38..40], average [41..45].
                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[4 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    SG_max_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[9 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    SG_max_cellnum = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[12 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    SG_min_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[17 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    SG_min_cellnum = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[20 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    SG_avg = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[25 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    T_max_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[30 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    T_max_cellnum = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[33 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    T_min_value = CleanString(s);
                    for (int i = 0; i < 4; i++)
                        ascii_temp[i] = INBuffer[38 + i];
                    ascii_temp[3] = 0;
                    s = vAscii.GetString(ascii_temp);
                    T_min_cellnum = CleanString(s);

                    for (int i = 0; i < 6; i++)
                        ascii_temp[i] = INBuffer[41 + i];
                    ascii_temp[5] = 0;
                    s = vAscii.GetString(ascii_temp);
                    T_avg = CleanString(s);



                    V_max_value = "";
                    V_max_cellnum = "";
                    V_min_value = "";
                    V_min_cellnum = "";
                    V_avg = "";
                    V_sum = "";

                }
                return (1);
            }
            else
            {
                V_max_value = "";
                V_max_cellnum = "";
                V_min_value = "";
                V_min_cellnum = "";
                V_avg = "";
                V_sum = "";
                SG_max_value = "";
                SG_max_cellnum = "";
                SG_min_value = "";
                SG_min_cellnum = "";
                SG_avg = "";
                T_max_value = "";
                T_max_cellnum = "";
                T_min_value = "";
                T_min_cellnum = "";
                T_avg = "";
                return (0);
            }
        }

        /// <summary>
        /// Keeps the characters before the first character whose low byte is zero and drops the
        /// rest. Each character is narrowed to one byte and decoded as ASCII, so non-ASCII bytes
        /// come back as '?'. For example, "12.5\0xy" returns "12.5". Input must have at most 200
        /// characters before its first zero, the size of the scratch buffer.
        /// </summary>
        static public String CleanString(String In_String)
        {
            String Out_String = "";
            String s2 = "";
            Byte[] ascii_temp = new Byte[200];
            ASCIIEncoding vAscii = new ASCIIEncoding();
            Char wrk_char;
            Int32 j;

            for (j = 0; j < In_String.Length; j++)
            {
                wrk_char = In_String[j];

                if (((Byte)wrk_char == 0X00))
                {
                    break;
                }
                ascii_temp[j] = (Byte)In_String[j];
            }
            // The whole 200-byte buffer is decoded, including its unused zero bytes, so the result
            // carries trailing '\0' characters until the Trim on the next line removes them from
            // both ends.
            s2 = vAscii.GetString(ascii_temp);

            Out_String = s2.Trim(new Char[] { '\0' });




            return (Out_String);
        }







        /// <summary>
        /// Uses the simple two-way index split (below 8 → group 0, else group 1 minus 8) and writes
        /// the name's characters as bytes from [4]. The byte right after the name is left at 0X00
        /// from allocation because padding starts one position later. For example, a 5-character
        /// name fills [4] to [8], leaves [9] zero, and pads [10] onward with 0XFF.
        /// </summary>
        static public Byte[] SendOneFileNameCommand(Int32 String_ID_int, String Filename)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [1] SEND ONE STRINGS FILE NAME
            CommandBuffer[1] = 0X90;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            // Each character is narrowed to one byte, and the i < 60 bound caps the copy at [63].
            for (int i = 0; i < Filename.Length && i < 60; i++)
            {
                CommandBuffer[i + 4] = (Byte)Filename[i];
            }

            for (int i = 4 + Filename.Length + 1; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }

        static public Int32 SendOneFileNameResults(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X90)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }






        /// <summary>
        /// Empty strings are replaced by default values before packing. The two-way index split
        /// then picks the layout: group 1 packs only the two voltage limits, and group 0 packs the
        /// gravity and temperature limits. Each string is read by fixed character positions, so it
        /// must be at least as long as its default (six characters for voltages, five for the
        /// others) or indexing throws.
        /// </summary>
        static public Byte[] SendOneLimitsCommand(Int32 String_ID_int, String Vlim_hi, String Vlim_lo, String SGlim_hi, String SGlim_lo, String Tlim_hi, String Tlim_lo)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [1] SEND ONE STRING LIMITS
            CommandBuffer[1] = 0X85;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;


            if (Vlim_hi == "")
                Vlim_hi = "20.000";
            if (Vlim_lo == "")
                Vlim_lo = "00.000";
            if (SGlim_hi == "")
                SGlim_hi = "2.000";
            if (SGlim_lo == "")
                SGlim_lo = "0.000";
            if (Tlim_hi == "")
                Tlim_hi = "200.0";
            if (Tlim_lo == "")
                Tlim_lo = "000.0";




            // Position 2 of each voltage string is skipped, which is the decimal point in the
            // default layout. For example, "20.000" sends '2','0','0','0','0' in [4] to [8], and
            // the low limit fills [9] to [13].
            if (String_ID == 1)
            {
                CommandBuffer[4] = (Byte)Vlim_hi[0];
                CommandBuffer[5] = (Byte)Vlim_hi[1];
                CommandBuffer[6] = (Byte)Vlim_hi[3];
                CommandBuffer[7] = (Byte)Vlim_hi[4];
                CommandBuffer[8] = (Byte)Vlim_hi[5];
                CommandBuffer[9] = (Byte)Vlim_lo[0];
                CommandBuffer[10] = (Byte)Vlim_lo[1];
                CommandBuffer[11] = (Byte)Vlim_lo[3];
                CommandBuffer[12] = (Byte)Vlim_lo[4];
                CommandBuffer[13] = (Byte)Vlim_lo[5];
                for (uint i = 14; i < 65; i++)
                {
                    CommandBuffer[i] = 0XFF;
                }

                return (CommandBuffer);
            }
            else
            {
                // Each field is sent as a literal '0' (0X30) followed by four digits, skipping the
                // point. Gravity limits skip position 1 and temperature limits skip position 3.
                // For example, "2.000" becomes '0','2','0','0','0' and "200.0" becomes
                // '0','2','0','0','0'. The four five-byte fields occupy [4] to [23].
                CommandBuffer[4] = 0X30;
                CommandBuffer[5] = (Byte)SGlim_hi[0];
                CommandBuffer[6] = (Byte)SGlim_hi[2];
                CommandBuffer[7] = (Byte)SGlim_hi[3];
                CommandBuffer[8] = (Byte)SGlim_hi[4];
                CommandBuffer[9] = 0X30;
                CommandBuffer[10] = (Byte)SGlim_lo[0];
                CommandBuffer[11] = (Byte)SGlim_lo[2];
                CommandBuffer[12] = (Byte)SGlim_lo[3];
                CommandBuffer[13] = (Byte)SGlim_lo[4];
                CommandBuffer[14] = 0X30;
                CommandBuffer[15] = (Byte)Tlim_hi[0];
                CommandBuffer[16] = (Byte)Tlim_hi[1];
                CommandBuffer[17] = (Byte)Tlim_hi[2];
                CommandBuffer[18] = (Byte)Tlim_hi[4];
                CommandBuffer[19] = 0X30;
                CommandBuffer[20] = (Byte)Tlim_lo[0];
                CommandBuffer[21] = (Byte)Tlim_lo[1];
                CommandBuffer[22] = (Byte)Tlim_lo[2];
                CommandBuffer[23] = (Byte)Tlim_lo[4];
                for (uint i = 24; i < 65; i++)
                {
                    CommandBuffer[i] = 0XFF;
                }

                return (CommandBuffer);
            }
        }

        static public Int32 SendOneLimitsResults(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X85)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }





        /// <summary>
        /// Uses the same two-way index split as SendOneFileNameCommand. The reply, code 0X91, is
        /// read by GetOneFilenameResults.
        /// </summary>
        static public Byte[] GetOneFilenameCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRING FILE NAME
            CommandBuffer[1] = 0X91;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        /// <summary>
        /// Collects characters from [4] until the first 0X00, cleans them, and accepts the name
        /// only if it has at least 5 characters and ends in exactly ".adf" (case-sensitive);
        /// otherwise Filename is empty. Every matching echo returns 1, whether or not a name was
        /// accepted, so callers must test for an empty Filename. Only a wrong echo returns 0.
        /// </summary>
        static public Int32 GetOneFilenameResults(Byte[] INBuffer, out String Filename)
        {
            string fname_temp = "";
            string fname;
            Filename = "";
            char wrk_char;
            string lastch4;

            if (INBuffer[1] == 0X91)
            {
                for (int i = 4; i < 65; i++)
                {
                    wrk_char = System.Convert.ToChar(INBuffer[i]);
                    fname_temp = fname_temp + wrk_char;
                    if (wrk_char == 0X00)
                    {
                        fname = CleanString(fname_temp);

                        if (fname.Length < 5)
                        {
                            Filename = "";
                            return (1);
                        }
                        Filename = fname;
                        // Removing all but the last four characters leaves the extension. For
                        // "a.adf" that is ".adf", so the name is accepted. The length check above
                        // guarantees there are at least four characters to keep.
                        lastch4 = fname.Remove(0, fname.Length - 4);
                        if (lastch4 != ".adf")
                        {
                            Filename = "";
                            return (1);
                        }
                        else
                        {
                            Filename = fname;
                            return (1);
                        }
                    }
                }
                Filename = "";

                return (1);
            }
            else
            {
                Filename = "";
                return (0);
            }
        }

        /// <summary>
        /// Uses the same three-way mapping as GetOneStringInfoCommand. The multi-packet reply, code
        /// 0X92, is assembled by GetOneUSBData_FileResults.
        /// </summary>
        static public Byte[] GetOneUSBData_FileCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else if (String_ID_int < 36)
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }
            else
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRING DATA FILE
            CommandBuffer[1] = 0X92;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        /// <summary>
        /// The group byte [2] is always 0 and the raw index goes in [3] with no split. The reply,
        /// code 0X96, is assembled by GetOneUSBDischarge_FileResults.
        /// </summary>
        static public Byte[] GetOneUSBDischargeData_FileCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            String_modID = (Byte)(String_ID_int);

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE DISCHARGE DATA FILE
            CommandBuffer[1] = 0X96;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }



        /// <summary>
        /// Uses the two-way index split. The reply, code 0X86, is assembled by
        /// GetOneCDF_FileResults.
        /// </summary>
        static public Byte[] GetOneCDF_FileCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [6] QUERY ONE STRING CDF FILE
            CommandBuffer[1] = 0X86;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);

        }





        /// <summary>
        /// Sends code 0X98 with [2] and [3] set to zero. GetDeleteDischargeTestResults confirms it
        /// through the echo byte only.
        /// </summary>
        static public Byte[] GetDeleteDischargeTest()
        {
            Byte[] CommandBuffer = new Byte[65];
            CommandBuffer[0] = 0X00;
            CommandBuffer[1] = 0X98;
            CommandBuffer[2] = 0X00;
            CommandBuffer[3] = 0X00;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }

            return (CommandBuffer);
        }






        /// <summary>
        /// Uses the two-way index split. GetDeleteOneStrResults confirms it through the echo byte
        /// only.
        /// </summary>
        static public Byte[] GetDeleteOneStrCommand(Int32 String_ID_int)
        {
            Byte[] CommandBuffer = new Byte[65];

            Byte String_ID = 0;
            Byte String_modID = 0;

            if (String_ID_int < 8)
            {
                String_ID = 0;
                String_modID = (Byte)(String_ID_int);
            }
            else
            {
                String_ID = 1;
                String_modID = (Byte)(String_ID_int - 8);
            }

            CommandBuffer[0] = 0X00;
            // [1] ERASE ONE STRING
            CommandBuffer[1] = 0X89;
            CommandBuffer[2] = String_ID;
            CommandBuffer[3] = String_modID;

            for (uint i = 4; i < 65; i++)
            {
                CommandBuffer[i] = 0XFF;
            }
            return (CommandBuffer);
        }

        static public Int32 GetDeleteOneStrResults(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X89)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }

        static public Int32 GetDeleteDischargeTestResults(Byte[] INBuffer)
        {
            // [1] ERASE DISCHARGE TEST
            if (INBuffer[1] == 0X98)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }

        /// <summary>
        /// Handles one packet of a multi-packet text transfer. [4] and [5] hold a little-endian
        /// line count, and [6] to [64] carry 59 text bytes. Completed lines (ending in '\n') are
        /// appended to the accumulated text and echoed to the console, while an unfinished line is
        /// carried in temp_str into the next call. On a wrong echo, all state passes through
        /// unchanged and the page count does not advance, even though 1 is still returned.
        /// </summary>
        static public Int32 GetOneCDF_FileResults(Byte[] INBuffer,
            Int32 linecount_recieved_in, Int32 pages_recieved_in, String cdf_str_in, String temp_str,
            out Int32 pages_recieved_out, out Int32 linecount_recieved_out, out String cdf_str_out, out String temp_str_out)
        {
            Int32 tx_linecount = 0;
            char ch;

            if (INBuffer[1] == 0X86)
            {
                tx_linecount = INBuffer[4] + 256 * (INBuffer[5]);

                for (int copy_count = 6; copy_count < 65; copy_count++)
                {
                    ch = System.Convert.ToChar(INBuffer[copy_count]);
                    temp_str = temp_str + ch;
                    if (ch == '\n')
                    {
                        cdf_str_in = cdf_str_in + temp_str;
                        System.Console.Write(temp_str);
                        temp_str = "";
                        linecount_recieved_in++;
                    }
                    // Reading stops once more than tx_linecount+29 lines have been counted. With a
                    // count of 10, the loop breaks after the 40th line, and any bytes after that
                    // in the packet are dropped.
                    if (linecount_recieved_in > (tx_linecount + 29))
                    {
                        break;
                    }

                }
                // The page count advances only for packets with the right echo, so the caller can
                // compare it with the number of requests to detect ignored replies.
                pages_recieved_in++;
            }

            pages_recieved_out = pages_recieved_in;
            linecount_recieved_out = linecount_recieved_in;
            cdf_str_out = cdf_str_in;
            temp_str_out = temp_str;
            return (1);
        }

        /// <summary>
        /// Uses the same accumulation as GetOneCDF_FileResults, keyed to 0X92. Here reading stops
        /// once the received line count exceeds the packet's count itself, with no +29 allowance,
        /// so a count of 10 stops after the 11th line.
        /// </summary>
        static public Int32 GetOneUSBData_FileResults(Byte[] INBuffer,
            Int32 linecount_recieved_in, Int32 pages_recieved_in, String cdf_str_in, String temp_str,
            out Int32 pages_recieved_out, out Int32 linecount_recieved_out, out String cdf_str_out, out String temp_str_out)
        {
            Int32 tx_linecount = 0;
            char ch;

            if (INBuffer[1] == 0X92)
            {
                tx_linecount = INBuffer[4] + 256 * (INBuffer[5]);

                for (int copy_count = 6; copy_count < 65; copy_count++)
                {
                    ch = System.Convert.ToChar(INBuffer[copy_count]);
                    temp_str = temp_str + ch;
                    if (ch == '\n')
                    {
                        cdf_str_in = cdf_str_in + temp_str;
                        System.Console.Write(temp_str);
                        temp_str = "";
                        linecount_recieved_in++;
                    }
                    if (linecount_recieved_in > (tx_linecount))
                    {
                        break;
                    }

                }
                pages_recieved_in++;
            }

            pages_recieved_out = pages_recieved_in;
            linecount_recieved_out = linecount_recieved_in;
            cdf_str_out = cdf_str_in;
            temp_str_out = temp_str;
            return (1);
        }


        /// <summary>
        /// Uses the same logic and stop rule as GetOneUSBData_FileResults, keyed to 0X96.
        /// </summary>
        static public Int32 GetOneUSBDischarge_FileResults(Byte[] INBuffer,
            Int32 linecount_recieved_in, Int32 pages_recieved_in, String cdf_str_in, String temp_str,
            out Int32 pages_recieved_out, out Int32 linecount_recieved_out, out String cdf_str_out, out String temp_str_out)
        {
            Int32 tx_linecount = 0;
            char ch;

            if (INBuffer[1] == 0X96)
            {
                tx_linecount = INBuffer[4] + 256 * (INBuffer[5]);

                for (int copy_count = 6; copy_count < 65; copy_count++)
                {
                    ch = System.Convert.ToChar(INBuffer[copy_count]);
                    temp_str = temp_str + ch;
                    if (ch == '\n')
                    {
                        cdf_str_in = cdf_str_in + temp_str;
                        System.Console.Write(temp_str);
                        temp_str = "";
                        linecount_recieved_in++;
                    }
                    if (linecount_recieved_in > (tx_linecount))
                    {
                        break;
                    }

                }
                pages_recieved_in++;
            }

            pages_recieved_out = pages_recieved_in;
            linecount_recieved_out = linecount_recieved_in;
            cdf_str_out = cdf_str_in;
            temp_str_out = temp_str;
            return (1);
        }



        /// <summary>
        /// Reads five-byte ASCII fields in the same positions GetOneString... SendOneLimitsCommand
        /// packs them: voltages at [4..8] and [9..13], or gravity at [4..8] and [9..13] and
        /// temperature at [14..18] and [19..23]. No decimal point is put back, so a sent "20.000"
        /// reads back as "20000".
        /// </summary>
        static public Int32 GetOneStringLimitsResults(Byte[] INBuffer, out String V_limit_hi, out String V_limit_lo, out String SG_limit_hi, out String SG_limit_lo, out String Temp_limit_hi, out String Temp_limit_lo)
        {
            Byte[] ascii_temp = new Byte[5];

            Byte VSG;
            ASCIIEncoding vAscii = new ASCIIEncoding();

            if (INBuffer[1] == 0X81)
            {
                VSG = INBuffer[2];
                if (VSG == 1)
                {
                    ascii_temp[0] = INBuffer[4];
                    ascii_temp[1] = INBuffer[5];
                    ascii_temp[2] = INBuffer[6];
                    ascii_temp[3] = INBuffer[7];
                    ascii_temp[4] = INBuffer[8];
                    V_limit_hi = vAscii.GetString(ascii_temp);
                    ascii_temp[0] = INBuffer[9];
                    ascii_temp[1] = INBuffer[10];
                    ascii_temp[2] = INBuffer[11];
                    ascii_temp[3] = INBuffer[12];
                    ascii_temp[4] = INBuffer[13];
                    V_limit_lo = vAscii.GetString(ascii_temp);
                    SG_limit_hi = "";
                    SG_limit_lo = "";
                    Temp_limit_hi = "";
                    Temp_limit_lo = "";
                }
                else
                {
                    ascii_temp[0] = INBuffer[4];
                    ascii_temp[1] = INBuffer[5];
                    ascii_temp[2] = INBuffer[6];
                    ascii_temp[3] = INBuffer[7];
                    ascii_temp[4] = INBuffer[8];
                    SG_limit_hi = vAscii.GetString(ascii_temp);
                    ascii_temp[0] = INBuffer[9];
                    ascii_temp[1] = INBuffer[10];
                    ascii_temp[2] = INBuffer[11];
                    ascii_temp[3] = INBuffer[12];
                    ascii_temp[4] = INBuffer[13];
                    SG_limit_lo = vAscii.GetString(ascii_temp);

                    ascii_temp[0] = INBuffer[14];
                    ascii_temp[1] = INBuffer[15];
                    ascii_temp[2] = INBuffer[16];
                    ascii_temp[3] = INBuffer[17];
                    ascii_temp[4] = INBuffer[18];
                    Temp_limit_hi = vAscii.GetString(ascii_temp);
                    ascii_temp[0] = INBuffer[19];
                    ascii_temp[1] = INBuffer[20];
                    ascii_temp[2] = INBuffer[21];
                    ascii_temp[3] = INBuffer[22];
                    ascii_temp[4] = INBuffer[23];
                    Temp_limit_lo = vAscii.GetString(ascii_temp);

                    V_limit_lo = "";
                    V_limit_hi = "";
                }
                return (1);
            }
            else
            {
                V_limit_lo = "";
                V_limit_hi = "";
                SG_limit_hi = "";
                SG_limit_lo = "";
                Temp_limit_hi = "";
                Temp_limit_lo = "";
                return (0);
            }

        }

        /// <summary>
        /// Pads with 0X00 like the reset and query packets.
        /// </summary>
        static public Byte[] GetEraseDeviceCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] ERASE Device
            CommandBuffer[1] = 0X04;

            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0X00;
            }

            return (CommandBuffer);

        }

        /// <summary>
        /// Does not check the echo byte and always returns 1. The seven ASCII bytes from [3] to [9]
        /// are returned whatever reply is passed in.
        /// </summary>
        static public Int32 GetQueryDeviceFirmwareResults(Byte[] INBuffer, out String firmware_str)
        {
            Byte[] ascii_temp = new Byte[7];

            ascii_temp[0] = INBuffer[3];
            ascii_temp[1] = INBuffer[4];
            ascii_temp[2] = INBuffer[5];
            ascii_temp[3] = INBuffer[6];
            ascii_temp[4] = INBuffer[7];
            ascii_temp[5] = INBuffer[8];
            ascii_temp[6] = INBuffer[9];
            ASCIIEncoding vAscii = new ASCIIEncoding();
            firmware_str = vAscii.GetString(ascii_temp);

            return (1);
        }

        /// <summary>
        /// Builds a packet with no padding loop: the flags and fifteen value fields fill [2] to
        /// [64] exactly. Empty strings are replaced by defaults first, and every string must be at
        /// least as long as its default or indexing throws.
        /// </summary>
        static public Byte[] SetDischargeTestSetup(Boolean IncludeLoadCurrent, Boolean IncludeSGInitial, Boolean IncludeSGFinal, String LoadICal, String FloatVlim_hi, String FloatVlim_lo, String LoadVlim_lo,
                                                String InitalSGlim_hi, String InitalSGlim_lo, String InitalTlim_hi, String InitalTlim_lo,
                                                String FinalSGlim_hi, String FinalSGlim_lo, String FinalTlim_hi, String FinalTlim_lo,
                                                String IDClim_hi, String IDClim_lo)
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [1] SET DISCHARGE TEST SETUP
            CommandBuffer[1] = 0X9A;

            // An included option is sent as 0X00 and an excluded one as 0XFF.
            // GetDischargeTestSetupResults reads 0X00 as true, so the two stay consistent.
            if (IncludeLoadCurrent == true)
            {
                CommandBuffer[2] = 0X00;
            }
            else
            {
                CommandBuffer[2] = 0XFF;
            }
            if (IncludeSGInitial == true)
            {
                CommandBuffer[3] = 0X00;
            }
            else
            {
                CommandBuffer[3] = 0XFF;
            }

            if (IncludeSGFinal == true)
            {
                CommandBuffer[4] = 0X00;
            }
            else
            {
                CommandBuffer[4] = 0XFF;
            }



            if (LoadICal == "")
                LoadICal = "0000.0";

            if (FloatVlim_hi == "")
                FloatVlim_hi = "20.000";
            if (FloatVlim_lo == "")
                FloatVlim_lo = "00.000";
            if (LoadVlim_lo == "")
                LoadVlim_lo = "00.000";




            if (InitalSGlim_hi == "")
                InitalSGlim_hi = "2.000";
            if (InitalSGlim_lo == "")
                InitalSGlim_lo = "0.000";
            if (InitalTlim_hi == "")
                InitalTlim_hi = "200.0";
            if (InitalTlim_lo == "")
                InitalTlim_lo = "000.0";

            if (FinalSGlim_hi == "")
                FinalSGlim_hi = "2.000";
            if (FinalSGlim_lo == "")
                FinalSGlim_lo = "0.000";
            if (FinalTlim_hi == "")
                FinalTlim_hi = "200.0";
            if (FinalTlim_lo == "")
                FinalTlim_lo = "000.0";


            if (IDClim_hi == "")
                IDClim_hi = "999.9";
            if (IDClim_lo == "")
                IDClim_lo = "000.0";



            // Each field drops its decimal point. The current value sends positions 0 to 3 and 5
            // (five bytes), voltages send 0, 1, 3, 4 and 5, gravity sends 0, 2, 3 and 4 (four
            // bytes with no leading '0', unlike SendOneLimitsCommand), and temperature and the
            // last pair send 0, 1, 2 and 4. For example, "0000.0" becomes '0','0','0','0','0'.
            CommandBuffer[5] = (Byte)LoadICal[0];
            CommandBuffer[6] = (Byte)LoadICal[1];
            CommandBuffer[7] = (Byte)LoadICal[2];
            CommandBuffer[8] = (Byte)LoadICal[3];
            CommandBuffer[9] = (Byte)LoadICal[5];
            CommandBuffer[10] = (Byte)FloatVlim_hi[0];
            CommandBuffer[11] = (Byte)FloatVlim_hi[1];
            CommandBuffer[12] = (Byte)FloatVlim_hi[3];
            CommandBuffer[13] = (Byte)FloatVlim_hi[4];
            CommandBuffer[14] = (Byte)FloatVlim_hi[5];
            CommandBuffer[15] = (Byte)FloatVlim_lo[0];
            CommandBuffer[16] = (Byte)FloatVlim_lo[1];
            CommandBuffer[17] = (Byte)FloatVlim_lo[3];
            CommandBuffer[18] = (Byte)FloatVlim_lo[4];
            CommandBuffer[19] = (Byte)FloatVlim_lo[5];
            CommandBuffer[20] = (Byte)LoadVlim_lo[0];
            CommandBuffer[21] = (Byte)LoadVlim_lo[1];
            CommandBuffer[22] = (Byte)LoadVlim_lo[3];
            CommandBuffer[23] = (Byte)LoadVlim_lo[4];
            CommandBuffer[24] = (Byte)LoadVlim_lo[5];
            CommandBuffer[25] = (Byte)InitalSGlim_hi[0];
            CommandBuffer[26] = (Byte)InitalSGlim_hi[2];
            CommandBuffer[27] = (Byte)InitalSGlim_hi[3];
            CommandBuffer[28] = (Byte)InitalSGlim_hi[4];
            CommandBuffer[29] = (Byte)InitalSGlim_lo[0];
            CommandBuffer[30] = (Byte)InitalSGlim_lo[2];
            CommandBuffer[31] = (Byte)InitalSGlim_lo[3];
            CommandBuffer[32] = (Byte)InitalSGlim_lo[4];
            CommandBuffer[33] = (Byte)InitalTlim_hi[0];
            CommandBuffer[34] = (Byte)InitalTlim_hi[1];
            CommandBuffer[35] = (Byte)InitalTlim_hi[2];
            CommandBuffer[36] = (Byte)InitalTlim_hi[4];
            CommandBuffer[37] = (Byte)InitalTlim_lo[0];
            CommandBuffer[38] = (Byte)InitalTlim_lo[1];
            CommandBuffer[39] = (Byte)InitalTlim_lo[2];
            CommandBuffer[40] = (Byte)InitalTlim_lo[4];
            CommandBuffer[41] = (Byte)FinalSGlim_hi[0];
            CommandBuffer[42] = (Byte)FinalSGlim_hi[2];
            CommandBuffer[43] = (Byte)FinalSGlim_hi[3];
            CommandBuffer[44] = (Byte)FinalSGlim_hi[4];
            CommandBuffer[45] = (Byte)FinalSGlim_lo[0];
            CommandBuffer[46] = (Byte)FinalSGlim_lo[2];
            CommandBuffer[47] = (Byte)FinalSGlim_lo[3];
            CommandBuffer[48] = (Byte)FinalSGlim_lo[4];
            CommandBuffer[49] = (Byte)FinalTlim_hi[0];
            CommandBuffer[50] = (Byte)FinalTlim_hi[1];
            CommandBuffer[51] = (Byte)FinalTlim_hi[2];
            CommandBuffer[52] = (Byte)FinalTlim_hi[4];
            CommandBuffer[53] = (Byte)FinalTlim_lo[0];
            CommandBuffer[54] = (Byte)FinalTlim_lo[1];
            CommandBuffer[55] = (Byte)FinalTlim_lo[2];
            CommandBuffer[56] = (Byte)FinalTlim_lo[4];
            CommandBuffer[57] = (Byte)IDClim_hi[0];
            CommandBuffer[58] = (Byte)IDClim_hi[1];
            CommandBuffer[59] = (Byte)IDClim_hi[2];
            CommandBuffer[60] = (Byte)IDClim_hi[4];
            CommandBuffer[61] = (Byte)IDClim_lo[0];
            CommandBuffer[62] = (Byte)IDClim_lo[1];
            CommandBuffer[63] = (Byte)IDClim_lo[2];
            CommandBuffer[64] = (Byte)IDClim_lo[4];







            return (CommandBuffer);

        }

        static public Int32 SetDischargeTestSetupResults(Byte[] INBuffer)
        {
            if (INBuffer[1] == 0X9A)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }


        /// <summary>
        /// Pads with 0X00. The reply, code 0X99, is read by GetDischargeTestSetupResults.
        /// </summary>
        static public Byte[] GetDischargeTestSetupCommand()
        {
            Byte[] CommandBuffer = new Byte[65];

            CommandBuffer[0] = 0X00;
            // [47] Discharge Test Setup Query
            CommandBuffer[1] = 0X99;


            for (uint i = 2; i < 65; i++)
            {
                CommandBuffer[i] = 0X00;
            }

            return (CommandBuffer);

        }




        /// <summary>
        /// Mirrors the SetDischargeTestSetup layout. Flags in [2] to [4] are true only when 0X00,
        /// so any nonzero byte reads as excluded. The current and three voltage fields come back as
        /// five raw digits without a point, while the four-byte fields get their point back as
        /// shown below. A wrong echo returns 0 with false flags and empty strings.
        /// </summary>
        static public Int32 GetDischargeTestSetupResults(Byte[] INBuffer,
                                                            out Boolean IncludeLoadCurrent, out Boolean IncludeSGInitial, out Boolean IncludeSGFinal, out String LoadICal, out String FloatVlim_hi, out String FloatVlim_lo, out String LoadVlim_lo,
                                                            out String InitialSGlim_hi, out String InitialSGlim_lo, out String InitialTlim_hi, out String InitialTlim_lo,
                                                            out String FinalSGlim_hi, out String FinalSGlim_lo, out String FinalTlim_hi, out String FinalTlim_lo,
                                                            out String IDClim_hi, out String IDClim_lo)
        {
            Byte[] ascii_temp = new Byte[5];

            ASCIIEncoding vAscii = new ASCIIEncoding();

            if (INBuffer[1] == 0X99)
            {

                if (INBuffer[2] == 0X00)
                {
                    IncludeLoadCurrent = true;
                }
                else
                {
                    IncludeLoadCurrent = false;
                }

                if (INBuffer[3] == 0X00)
                {
                    IncludeSGInitial = true;
                }
                else
                {
                    IncludeSGInitial = false;
                }

                if (INBuffer[4] == 0X00)
                {
                    IncludeSGFinal = true;
                }
                else
                {
                    IncludeSGFinal = false;
                }

                ascii_temp[0] = INBuffer[5];
                ascii_temp[1] = INBuffer[6];
                ascii_temp[2] = INBuffer[7];
                ascii_temp[3] = INBuffer[8];
                ascii_temp[4] = INBuffer[9];
                LoadICal = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[10];
                ascii_temp[1] = INBuffer[11];
                ascii_temp[2] = INBuffer[12];
                ascii_temp[3] = INBuffer[13];
                ascii_temp[4] = INBuffer[14];
                FloatVlim_hi = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[15];
                ascii_temp[1] = INBuffer[16];
                ascii_temp[2] = INBuffer[17];
                ascii_temp[3] = INBuffer[18];
                ascii_temp[4] = INBuffer[19];
                FloatVlim_lo = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[20];
                ascii_temp[1] = INBuffer[21];
                ascii_temp[2] = INBuffer[22];
                ascii_temp[3] = INBuffer[23];
                ascii_temp[4] = INBuffer[24];
                LoadVlim_lo = vAscii.GetString(ascii_temp);
                // The decimal point (0X2E) is reinserted at index 1 for gravity fields and at
                // index 3 for temperature and the last two fields. For example, bytes
                // '2','0','0','0' read back as "2.000", and '2','0','0','0' in a temperature field
                // read back as "200.0".
                ascii_temp[0] = INBuffer[25];
                ascii_temp[1] = 0X2E;
                ascii_temp[2] = INBuffer[26];
                ascii_temp[3] = INBuffer[27];
                ascii_temp[4] = INBuffer[28];
                InitialSGlim_hi = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[29];
                ascii_temp[1] = 0X2E;
                ascii_temp[2] = INBuffer[30];
                ascii_temp[3] = INBuffer[31];
                ascii_temp[4] = INBuffer[32];
                InitialSGlim_lo = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[33];
                ascii_temp[1] = INBuffer[34];
                ascii_temp[2] = INBuffer[35];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[36];
                InitialTlim_hi = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[37];
                ascii_temp[1] = INBuffer[38];
                ascii_temp[2] = INBuffer[39];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[40];
                InitialTlim_lo = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[41];
                ascii_temp[1] = 0X2E;
                ascii_temp[2] = INBuffer[42];
                ascii_temp[3] = INBuffer[43];
                ascii_temp[4] = INBuffer[44];
                FinalSGlim_hi = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[45];
                ascii_temp[1] = 0X2E;
                ascii_temp[2] = INBuffer[46];
                ascii_temp[3] = INBuffer[47];
                ascii_temp[4] = INBuffer[48];
                FinalSGlim_lo = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[49];
                ascii_temp[1] = INBuffer[50];
                ascii_temp[2] = INBuffer[51];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[52];
                FinalTlim_hi = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[53];
                ascii_temp[1] = INBuffer[54];
                ascii_temp[2] = INBuffer[55];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[56];
                FinalTlim_lo = vAscii.GetString(ascii_temp);
                ascii_temp[0] = INBuffer[57];
                ascii_temp[1] = INBuffer[58];
                ascii_temp[2] = INBuffer[59];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[60];
                IDClim_hi = vAscii.GetString(ascii_temp);

                ascii_temp[0] = INBuffer[61];
                ascii_temp[1] = INBuffer[62];
                ascii_temp[2] = INBuffer[63];
                ascii_temp[3] = 0X2E;
                ascii_temp[4] = INBuffer[64];
                IDClim_lo = vAscii.GetString(ascii_temp);

                return (1);
            }
            else
            {
                IncludeLoadCurrent = false;
                IncludeSGInitial = false;
                IncludeSGFinal = false;

                LoadICal = "";
                FloatVlim_hi = "";
                FloatVlim_lo = "";
                LoadVlim_lo = "";
                InitialSGlim_hi = "";
                InitialSGlim_lo = "";
                InitialTlim_hi = "";
                InitialTlim_lo = "";
                FinalSGlim_hi = "";
                FinalSGlim_lo = "";
                FinalTlim_hi = "";
                FinalTlim_lo = "";
                IDClim_hi = "";
                IDClim_lo = "";
                return (0);
            }
        }
















        /// <summary>
        /// Does not check the echo byte and always returns 1. It reads [2] as the packet size and
        /// [4] as the region type, skipping [3], then two 4-byte fields from [5] and [9].
        /// </summary>
        static public Int32 GetQueryDeviceResults(Byte[] INBuffer, out Byte bytesPerPacket, out Byte MemReg_Type, out Int64 MemReg_Address, out Int64 MemReg_Size)
        {
            Byte[] address_bytes = new Byte[4];
            Byte[] size_bytes = new Byte[4];

            bytesPerPacket = INBuffer[2];

            MemReg_Type = INBuffer[4];

            address_bytes[0] = INBuffer[5];
            address_bytes[1] = INBuffer[6];
            address_bytes[2] = INBuffer[7];
            address_bytes[3] = INBuffer[8];

            size_bytes[0] = INBuffer[9];
            size_bytes[1] = INBuffer[10];
            size_bytes[2] = INBuffer[11];
            size_bytes[3] = INBuffer[12];

            // BitConverter reads in the host's byte order, so on little-endian hosts [5] and [9]
            // are the lowest bytes. Because the value passes through Int32 before widening, a
            // field of 0X80000000 or more becomes negative.
            MemReg_Address = BitConverter.ToInt32(address_bytes, 0);
            MemReg_Size = BitConverter.ToInt32(size_bytes, 0);
            return (1);
        }



        /// <summary>
        /// Builds one program-write packet: [1] is the command, [2] to [5] are the low four bytes
        /// of the address, [6] is the data byte count, and data starts at [9]. It consumes
        /// bytesPerPacket bytes from program_data, or fewer if the region ends, and returns the
        /// advanced address and index for the next call. Status is 1 for an all-0XFF packet, 255
        /// when the region's last packet carries data, and 0 otherwise.
        /// </summary>
        static public Byte[] GetProgramPicBuffer(Int64 address, Byte[] program_data, Int64 program_data_index, Int64 bytesPerPacket, Byte bytesPerAddress, Int64 MemReg_Address, Int64 MemReg_Size, out Byte programming_status, out Int64 new_address, out Int64 new_program_data_index)
        {
            Byte[] write_buffer = new Byte[65];
            Byte[] address_bytes;
            Byte byte_in_address = 1;
            Byte program_command = 5;
            Byte end_program_command = 6;
            // blank_packet starts true and is cleared by any checked byte that is not 0XFF. If
            // it is still true at the end, the whole packet is blank and the caller sees status 1.
            Boolean blank_packet = true;
            Boolean region_end = false;
            Byte j;


            programming_status = 0;

            write_buffer[0] = 0X00;
            write_buffer[1] = program_command;
            // [2] ADDRESS
            address_bytes = BitConverter.GetBytes(address);
            write_buffer[2] = address_bytes[0];
            write_buffer[3] = address_bytes[1];
            write_buffer[4] = address_bytes[2];
            write_buffer[5] = address_bytes[3];

            // This zero-fill also leaves [7] and [8] at zero; they are never written later, since
            // data starts at [9].
            for (Byte i = 6; i < 65; i++)
            {
                write_buffer[i] = 0X00;
            }


            // j counts data bytes and ends equal to bytesPerPacket when the region is not reached.
            // program_data must hold at least that many bytes past program_data_index. Since j is
            // a Byte, the packet size must stay below 256.
            for (j = 0; j < bytesPerPacket; j++)
            {


                write_buffer[j + 9] = program_data[program_data_index];
                program_data_index = program_data_index + 1;
                if (program_data[program_data_index - 1] != 0XFF)
                {
                    // With two bytes per address, the check is decided by address parity and
                    // byte_in_address, the byte position within the current address.
                    if (bytesPerAddress == 2)
                    {
                        // At an odd address, a non-0XFF byte clears the blank flag only when it is
                        // not the second byte of that address. At an even address, any non-0XFF
                        // byte clears it.
                        if ((address % 2) != 0)
                        {
                            if (byte_in_address != 2)
                            {
                                blank_packet = false;
                            }
                        }
                        else
                        {
                            //high byte
                            blank_packet = false;
                        }
                    }
                    else
                    {
                        blank_packet = false;
                    }
                }
                // The address advances once per bytesPerAddress bytes. With 2 bytes per address, a
                // 56-byte packet advances the address by 28.
                if (byte_in_address == bytesPerAddress)
                {
                    address = address + 1;
                    byte_in_address = 1;
                }
                else
                {
                    byte_in_address = (Byte)(byte_in_address + 1);
                }
                // Reaching the end of the region (start + size) stops the packet early. j is
                // bumped here because the break skips the loop's own increment, so j becomes the
                // number of bytes actually copied.
                if (address >= (MemReg_Address + MemReg_Size))
                {
                    j = (Byte)(j + 1);
                    // Right-aligns the copied bytes so they end at [64] and zeroes everything
                    // before them down to [9]. The 56 iterations match the 56 bytes from [9] to
                    // [64]. For example, with bytesPerPacket 56 and j=3, [9],[10],[11] move to
                    // [62],[63],[64] and [9] to [61] become zero.
                    for (Byte k = 0; k < 56; k++)
                    {
                        if (k < j)
                        {
                            write_buffer[65 - k - 1] = write_buffer[j + 65 - bytesPerPacket - k - 1];
                        }
                        else
                        {
                            write_buffer[65 - k - 1] = 0X00;
                        }
                    }
                    region_end = true;
                    break;
                }

            }
            // The count in [6] is the full packet size normally, or the shortened count when the
            // region ended.
            write_buffer[6] = j;


            // A blank packet returns status 1 even at the region's end, and its command stays 5.
            // Only a non-blank final packet is switched to the end command with status 255. The
            // address and index advance in every case, so the caller can skip sending blank
            // packets and still continue.
            if (blank_packet == false)
            {
                if (region_end == true)
                {
                    write_buffer[1] = end_program_command;
                    programming_status = 255;
                }
                new_address = address;
                new_program_data_index = program_data_index;
                return (write_buffer);
            }
            else
            {
                programming_status = 1;
                new_address = address;
                new_program_data_index = program_data_index;
                return (write_buffer);
            }

        }

    }
}
