/*
 * Checks USBCOMMClass, which builds 65-byte command reports and parses the device's 65-byte
 * replies. Every builder leaves byte 0 zero and puts its command code in byte 1, often with
 * arguments from byte 2 and 0xFF after them. Every parser first compares byte 1 of the reply with
 * the code it expects. On a mismatch it returns 0 or a negative value and sets fallback outputs.
 * Replies are faked with the Reply and Text helpers, which leave every byte they don't set at
 * zero. The file-transfer page parsers carry their state in out parameters that the caller passes
 * back in on the next call.
 */
using System;
using System.Text;
using DLV40_USER_USB;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test pairs a command's bytes with the parser for its reply, then feeds that parser a
    /// reply with a wrong code, so both the success values and the fallback values are pinned.
    /// </summary>
    public class DLV40Tests
    {
        // A 65-byte reply with the code in [1] and ASCII text from byte [at].
        static Byte[] Text(Byte code, int at, string text)
        {
            // Text starts from a Reply so the code byte is already set. The ASCII text must fit in
            // the 65 - at bytes left, or GetBytes throws. The page test's 59 characters at offset
            // 6 end exactly on byte 64.
            Byte[] reply = Reply(code);
            Encoding.ASCII.GetBytes(text, 0, text.Length, reply, at);
            return reply;
        }

        // A 65-byte reply with the code in [1] and the given bytes from [2].
        static Byte[] Reply(Byte code, params Byte[] from2)
        {
            // Byte 0 and every byte not given stay zero, and some tests rely on that, such as the
            // zero type in byte 3 of the discharge info reply.
            Byte[] reply = new Byte[65];
            reply[1] = code;
            // The extra bytes start at byte 2, so at most 63 fit; a longer from2 makes Array.Copy
            // throw ArgumentException.
            Array.Copy(from2, 0, reply, 2, from2.Length);
            return reply;
        }

        [Fact]
        public void DeviceCommandsAndFirmware()
        {
            // Each check covers byte 0, the code and byte 2, which is 0x00 for reset, query and
            // erase but 0xFF for the firmware query and the beep.
            Assert.Equal(new Byte[] { 0x00, 0x08, 0x00 }, ObteRiaTests.Slice(USBCOMMClass.GetResetDeviceCommand(), 0, 3));
            Assert.Equal(new Byte[] { 0x00, 0x02, 0x00 }, ObteRiaTests.Slice(USBCOMMClass.GetQueryDeviceCommand(), 0, 3));
            Assert.Equal(new Byte[] { 0x00, 0x04, 0x00 }, ObteRiaTests.Slice(USBCOMMClass.GetEraseDeviceCommand(), 0, 3));
            Assert.Equal(new Byte[] { 0x00, 0x37, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.GetQueryDeviceFirmwareCommand(), 0, 3));
            Assert.Equal(new Byte[] { 0x00, 0x80, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.GetBeepCommand(), 0, 3));
            // The bootloader command is also checked at its end: it is 65 bytes long, with 0xFF
            // both right after its code and in the last byte, 64.
            Byte[] boot = USBCOMMClass.EnterBootloaderModeCommand();
            Assert.Equal(65, boot.Length);
            Assert.Equal(new Byte[] { 0x00, 0x88, 0xFF }, ObteRiaTests.Slice(boot, 0, 3));
            Assert.Equal(0xFF, boot[64]);

            String firmware;
            // The firmware text is read from byte 3 and cut to seven characters, so "V1.2.3Axx"
            // yields "V1.2.3A" without the trailing "xx"; a matching code 0x37 returns 1.
            Assert.Equal(1, USBCOMMClass.GetQueryDeviceFirmwareResults(Text(0x37, 3, "V1.2.3Axx"), out firmware));
            Assert.Equal("V1.2.3A", firmware);
        }

        [Fact]
        public void MiwiInfo()
        {
            // The network info command carries only code 0x9F; the single-module form puts 0xA0,
            // the module number and 0xFF in bytes 1 to 3.
            Assert.Equal(0x9F, USBCOMMClass.Get_DLV60_Miwi_Info_Command()[1]);
            Assert.Equal(new Byte[] { 0xA0, 5, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.Get_One_Module_Miwi_Info_Command(5), 1, 3));

            Byte[] PANID, address;
            Int32 channel, connections;
            Byte node;
            // Reply layout traced: bytes 2 and 3 are PANID 0x12 0x34, byte 4 the channel 25, bytes
            // 5 to 12 the eight-byte address, byte 13 the node 9 and byte 14 the connection count
            // 3.
            Assert.Equal(1, USBCOMMClass.Get_DLV60_Miwi_Info_Result(Reply(0x9F, 0x12, 0x34, 25, 1, 2, 3, 4, 5, 6, 7, 8, 9, 3),
                out PANID, out channel, out address, out node, out connections));
            Assert.Equal(new Byte[] { 0x12, 0x34 }, PANID);
            Assert.Equal(25, channel);
            Assert.Equal(new Byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, address);
            Assert.Equal(9, node);
            Assert.Equal(3, connections);
            // Feeding the 0xA0 reply to the network-wide parser is a code mismatch: it returns 0,
            // zero connections and an address whose last byte is 0xFF.
            Assert.Equal(0, USBCOMMClass.Get_DLV60_Miwi_Info_Result(Reply(0xA0), out PANID, out channel, out address, out node, out connections));
            Assert.Equal(0, connections);
            Assert.Equal(0xFF, address[7]);

            // The single-module reply has the same layout up to the node in byte 13 but no
            // connection count; its mismatch fallback sets the channel to 0xFF.
            Assert.Equal(1, USBCOMMClass.Get_One_Module_Miwi_Info_Result(Reply(0xA0, 0x12, 0x34, 25, 1, 2, 3, 4, 5, 6, 7, 8, 9),
                out PANID, out channel, out address, out node));
            Assert.Equal(8, address[7]);
            Assert.Equal(9, node);
            Assert.Equal(0, USBCOMMClass.Get_One_Module_Miwi_Info_Result(Reply(0x9F), out PANID, out channel, out address, out node));
            Assert.Equal(0xFF, channel);
        }

        [Fact]
        public void ConnectionTable()
        {
            // Removing takes the module number in byte 2 after code 0xA2; the listing, update and
            // count commands carry only their codes 0xA3, 0xA1 and 0x9B.
            Assert.Equal(new Byte[] { 0xA2, 4 }, ObteRiaTests.Slice(USBCOMMClass.Get_Remove_Module_from_Connection_Table_Command(4), 1, 2));
            Assert.Equal(0xA3, USBCOMMClass.GetAllActiveModulesfromDLV60_Command()[1]);
            Assert.Equal(0xA1, USBCOMMClass.Get_Update_Connection_Table_Command()[1]);
            Assert.Equal(0x9B, USBCOMMClass.Get_Num_Connected_Modules_Command()[1]);

            Byte[] table;
            // These three parsers return the count in byte 2 and copy that many entries from byte
            // 3 into the table, leaving the rest 0xFF. With count 2 and entries 7, 9, 11, the
            // table starts 7, 9, 0xFF and the 11 is never copied.
            Assert.Equal(2, USBCOMMClass.Get_Remove_Module_from_Connection_Table_Result(Reply(0xA2, 2, 7, 9, 11), out table));
            Assert.Equal(new Byte[] { 7, 9, 0xFF }, ObteRiaTests.Slice(table, 0, 3));
            Assert.Equal(2, USBCOMMClass.Get_Update_Connection_Table_Result(Reply(0xA1, 2, 7, 9), out table));
            Assert.Equal(new Byte[] { 7, 9, 0xFF }, ObteRiaTests.Slice(table, 0, 3));
            Assert.Equal(1, USBCOMMClass.Get_Num_Connected_Modules_Result(Reply(0x9B, 1, 7), out table));
            Assert.Equal(new Byte[] { 7, 0xFF }, ObteRiaTests.Slice(table, 0, 2));

            // 0XFF entries leave a gap and are not counted.
            Int32 active;
            // Unlike the others, this parser returns 1 rather than the count. It keeps each entry
            // in its own slot, and slots past the count of 3 are 0xFF.
            Assert.Equal(1, USBCOMMClass.GetAllActiveModulesfromDLV60_Result(Reply(0xA3, 3, 7, 0xFF, 9), out table, out active));
            Assert.Equal(2, active);
            Assert.Equal(new Byte[] { 7, 0xFF, 9, 0xFF }, ObteRiaTests.Slice(table, 0, 4));

            // Every table parser returns -1 on a wrong code; the table's first entry is still 0xFF
            // and the active count is 0.
            Assert.Equal(-1, USBCOMMClass.Get_Remove_Module_from_Connection_Table_Result(Reply(0xA1, 2, 7), out table));
            Assert.Equal(0xFF, table[0]);
            Assert.Equal(-1, USBCOMMClass.Get_Update_Connection_Table_Result(Reply(0xA2, 2, 7), out table));
            Assert.Equal(-1, USBCOMMClass.Get_Num_Connected_Modules_Result(Reply(0xA2, 2, 7), out table));
            Assert.Equal(-1, USBCOMMClass.GetAllActiveModulesfromDLV60_Result(Reply(0xA2, 2, 7), out table, out active));
            Assert.Equal(0, active);
        }

        [Fact]
        public void ModuleButtons()
        {
            Assert.Equal(0x9C, USBCOMMClass.GetIfModuleButtonsPushed()[1]);
            Byte last = 0;
            // A status of 0 to 3 in byte 2 is returned as it is, and byte 3 gives the last module,
            // 12 here, on every pass.
            for (Byte status = 0; status < 4; status++)
                Assert.Equal(status, USBCOMMClass.GetIfModuleButtonsPushedResult(Reply(0x9C, status, 12), out last));
            Assert.Equal(12, last);
            // A status outside 0 to 3 returns -1 but still reports the last module; only a wrong
            // reply code returns -2 and resets it to 0xFF.
            Assert.Equal(-1, USBCOMMClass.GetIfModuleButtonsPushedResult(Reply(0x9C, 4, 12), out last));
            Assert.Equal(12, last);
            Assert.Equal(-2, USBCOMMClass.GetIfModuleButtonsPushedResult(Reply(0x9D, 1, 12), out last));
            Assert.Equal(0xFF, last);
        }

        [Fact]
        public void BroadcastAndUnicastMessages()
        {
            Assert.Equal(0x9D, USBCOMMClass.SendBroadcastMessage()[1]);
            // Byte 2 of the broadcast reply maps 0x00 to 0, 0xFF to 1 and any other value to -1,
            // while a wrong code gives -2.
            Assert.Equal(0, USBCOMMClass.SendBroadcastMessageResult(Reply(0x9D, 0x00)));
            Assert.Equal(1, USBCOMMClass.SendBroadcastMessageResult(Reply(0x9D, 0xFF)));
            Assert.Equal(-1, USBCOMMClass.SendBroadcastMessageResult(Reply(0x9D, 0x01)));
            Assert.Equal(-2, USBCOMMClass.SendBroadcastMessageResult(Reply(0x9E, 0x00)));

            // The unicast command puts module 7 in byte 2 and copies the payload from byte 3, so
            // {2, 0x41, 0x42} fills bytes 3 to 5. 0xFF then follows in byte 6 and also sits in
            // byte 64.
            Byte[] unicast = USBCOMMClass.SendUnicastMessage(7, new Byte[] { 2, 0x41, 0x42 });
            Assert.Equal(new Byte[] { 0x00, 0x9E, 7, 2, 0x41, 0x42, 0xFF }, ObteRiaTests.Slice(unicast, 0, 7));
            Assert.Equal(0xFF, unicast[64]);
            // Only code 0x9E together with 0xFF in byte 2 counts as sent; a 0x00 status or another
            // code both give false.
            Assert.True(USBCOMMClass.SendUnicastMessageResult(Reply(0x9E, 0xFF)));
            Assert.False(USBCOMMClass.SendUnicastMessageResult(Reply(0x9E, 0x00)));
            Assert.False(USBCOMMClass.SendUnicastMessageResult(Reply(0x9D, 0xFF)));
        }

        [Fact]
        public void UnicastReplies()
        {
            // One reply serves all four parsers. Byte 2 is 0x02 and byte 3 is module 7. Readings
            // start at byte 5 as big-endian pairs, so 0x0C 0x80 gives 3200 and 0x00 0x01 gives 1.
            Byte[] reply = Reply(0x9C, 0x02, 7, 0, 0x0C, 0x80, 0x00, 0x01);
            // Cell 11 sits 22 bytes after cell 0, in bytes 27 and 28, so 0x01 0x02 reads as 0x0102
            // = 258; this shows that the twelve cells take two bytes each.
            reply[27] = 0x01; reply[28] = 0x02;
            Int32 module, value;
            Int32[] cells;
            Assert.True(USBCOMMClass.GetUnicastMessageResult_Identify(reply, out module));
            Assert.Equal(7, module);
            Assert.True(USBCOMMClass.GetUnicastMessageResult_AllVoltages(reply, out module, out cells));
            Assert.Equal(3200, cells[0]);
            Assert.Equal(1, cells[1]);
            Assert.Equal(258, cells[11]);
            // The LoadCurrent and AmbTemp parsers read the same first pair as cell 0, so both give
            // 3200 from this reply.
            Assert.True(USBCOMMClass.GetUnicastMessageResult_LoadCurrent(reply, out module, out value));
            Assert.Equal(3200, value);
            Assert.True(USBCOMMClass.GetUnicastMessageResult_AmbTemp(reply, out module, out value));
            Assert.Equal(3200, value);

            // Byte [2] other than 0X02 gives -1; another reply code gives -2.
            Assert.False(USBCOMMClass.GetUnicastMessageResult_Identify(Reply(0x9C, 0x01, 7), out module));
            Assert.Equal(-1, module);
            // The reading fallback is -20001, seen in cells[11] here and in value below, while
            // module carries the -1 or -2 result.
            Assert.False(USBCOMMClass.GetUnicastMessageResult_AllVoltages(Reply(0x9D, 0x02, 7), out module, out cells));
            Assert.Equal(-2, module);
            Assert.Equal(-20001, cells[11]);
            Assert.False(USBCOMMClass.GetUnicastMessageResult_LoadCurrent(Reply(0x9C, 0x00, 7), out module, out value));
            Assert.Equal(-20001, value);
            Assert.False(USBCOMMClass.GetUnicastMessageResult_AmbTemp(Reply(0x9D, 0x02, 7), out module, out value));
            Assert.Equal(-2, module);
        }

        [Fact]
        public void DateAndTime()
        {
            // The five two-digit strings go out as ten ASCII characters from byte 2, in the order
            // year 24, month 07, day 15, hour 09, minute 30.
            Byte[] sent = USBCOMMClass.SendDateTime("24", "07", "15", "09", "30");
            Assert.Equal("2407150930", Encoding.ASCII.GetString(sent, 2, 10));
            // The confirmation parser returns 1 only for code 0x82; the read command uses 0x83.
            Assert.Equal(1, USBCOMMClass.SetDateTimeConfirmation(Reply(0x82)));
            Assert.Equal(0, USBCOMMClass.SetDateTimeConfirmation(Reply(0x83)));
            Assert.Equal(0x83, USBCOMMClass.GetDateTimeCommand()[1]);

            String year, month, day, hour, minute, date, time;
            // The parser reads the same ten characters from byte 2 and builds date as
            // month/day/year and time as hour:minute, so "2407150930" gives "07/15/24" and
            // "09:30".
            Assert.Equal(1, USBCOMMClass.GetDateTimeResults(Text(0x83, 2, "2407150930"), out year, out month, out day, out hour, out minute, out date, out time));
            Assert.Equal("07/15/24", date);
            Assert.Equal("09:30", time);
            Assert.Equal("15", day);
            // On a wrong code it returns 0 and date falls back to "01/01/00".
            Assert.Equal(0, USBCOMMClass.GetDateTimeResults(Text(0x82, 2, "2407150930"), out year, out month, out day, out hour, out minute, out date, out time));
            Assert.Equal("01/01/00", date);
        }

        [Fact]
        public void DeviceMode()
        {
            // The mode goes in byte 3 after code 0x94 and a zero byte 2, with 0xFF after it.
            Assert.Equal(new Byte[] { 0x94, 0x00, 2, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.Set_DeviceModeCommand(2), 1, 4));
            Assert.Equal(1, USBCOMMClass.Set_DeviceModeResults(Reply(0x94)));
            Assert.Equal(0, USBCOMMClass.Set_DeviceModeResults(Reply(0x93)));
            Assert.Equal(0x93, USBCOMMClass.Get_DeviceTypeAndModeCommand()[1]);

            // The type text is read from byte 6 and the mode from byte 17; a wrong code returns 0
            // with mode -1.
            Byte[] reply = Text(0x93, 6, "DLV40A");
            reply[17] = 2;
            String type;
            Int32 mode;
            Assert.Equal(1, USBCOMMClass.Get_DeviceTypeAndModeResults(reply, out type, out mode));
            Assert.Equal("DLV40A", type);
            Assert.Equal(2, mode);
            Assert.Equal(0, USBCOMMClass.Get_DeviceTypeAndModeResults(Reply(0x94), out type, out mode));
            Assert.Equal(-1, mode);
        }

        [Fact]
        public void StringLimits()
        {
            String vhi, vlo, sghi, sglo, thi, tlo;
            // String 10 is group 1: voltage limits only, without their points.
            Byte[] sent = USBCOMMClass.SendOneLimitsCommand(10, "12.345", "10.500", "", "", "", "");
            // Byte 2 is the group and byte 3 the index within it: string 10 goes out as group 1,
            // index 2, and string 9 later as group 1, index 1.
            Assert.Equal(new Byte[] { 0x85, 1, 2 }, ObteRiaTests.Slice(sent, 1, 3));
            // Each limit loses its dot and takes five characters from byte 4, so "12.345" and
            // "10.500" become "1234510500"; group 1 then ends with 0xFF in byte 14.
            Assert.Equal("1234510500", Encoding.ASCII.GetString(sent, 4, 10));
            Assert.Equal(0xFF, sent[14]);
            // Turning the sent buffer into a 0x81 reply shows that the parser reads the layout the
            // builder writes and leaves the other group's fields empty.
            sent[1] = 0x81;
            Assert.Equal(1, USBCOMMClass.GetOneStringLimitsResults(sent, out vhi, out vlo, out sghi, out sglo, out thi, out tlo));
            Assert.Equal("12345", vhi);
            Assert.Equal("10500", vlo);
            Assert.Equal("", sghi);

            // String 3 is group 0: specific gravity and temperature, empty ones defaulted.
            sent = USBCOMMClass.SendOneLimitsCommand(3, "", "", "1.250", "", "055.5", "");
            // Group 0 sends four five-character fields from byte 4: "1.250" becomes "01250",
            // "055.5" becomes "00555" and each empty limit becomes "00000", 20 characters in all.
            Assert.Equal("01250000000055500000", Encoding.ASCII.GetString(sent, 4, 20));
            sent[1] = 0x81;
            Assert.Equal(1, USBCOMMClass.GetOneStringLimitsResults(sent, out vhi, out vlo, out sghi, out sglo, out thi, out tlo));
            Assert.Equal("01250", sghi);
            Assert.Equal("00555", thi);
            Assert.Equal("00000", tlo);
            Assert.Equal("", vhi);

            // Sending is confirmed by 0x85 and reading by 0x81, and each parser returns 0 for the
            // other's code.
            Assert.Equal(1, USBCOMMClass.SendOneLimitsResults(Reply(0x85)));
            Assert.Equal(0, USBCOMMClass.SendOneLimitsResults(Reply(0x81)));
            Assert.Equal(new Byte[] { 0x81, 1, 1 }, ObteRiaTests.Slice(USBCOMMClass.GetOneStringLimitsCommand(9), 1, 3));
            Assert.Equal(0, USBCOMMClass.GetOneStringLimitsResults(Reply(0x85), out vhi, out vlo, out sghi, out sglo, out thi, out tlo));
        }

        [Fact]
        public void StringInfo()
        {
            // String 5 gives group and index 0, 5; 10 gives 1, 2; 40 gives 0, 32. The discharge
            // form puts 1 in byte 2 even for string 5.
            Assert.Equal(new Byte[] { 0x84, 0, 5 }, ObteRiaTests.Slice(USBCOMMClass.GetOneStringInfoCommand(5), 1, 3));
            Assert.Equal(new Byte[] { 0x84, 1, 2 }, ObteRiaTests.Slice(USBCOMMClass.GetOneStringInfoCommand(10), 1, 3));
            Assert.Equal(new Byte[] { 0x84, 0, 32 }, ObteRiaTests.Slice(USBCOMMClass.GetOneStringInfoCommand(40), 1, 3));
            Assert.Equal(new Byte[] { 0x97, 1, 5 }, ObteRiaTests.Slice(USBCOMMClass.GetOneDischargeStringInfoCommand(5), 1, 3));

            Int32 readings;
            String date, time, last;
            Byte[] reply = Text(0x84, 6, "07/15/24..09:30");
            // The reading count is little-endian in bytes 4 and 5: 0x10 + 0x01 * 256 = 272. The
            // date is read from bytes 6 to 13 and the time from bytes 16 to 20, skipping the two
            // dots between them.
            reply[4] = 0x10; reply[5] = 0x01;
            Assert.Equal(1, USBCOMMClass.GetCVRStringInfoResults(reply, out readings, out date, out time));
            Assert.Equal(272, readings);
            Assert.Equal("07/15/24", date);
            Assert.Equal("09:30", time);
            Assert.Equal(0, USBCOMMClass.GetCVRStringInfoResults(Reply(0x97), out readings, out date, out time));

            // Type 0 in [3] carries the test start; any other type the time of the last discharge.
            reply[1] = 0x97;
            // Byte 3 is still zero from Reply, so date and time come from the same bytes as before
            // and last falls back to "--:--:--".
            Assert.Equal(1, USBCOMMClass.GetCVRDischargeStringInfoResults(reply, out readings, out date, out time, out last));
            Assert.Equal("07/15/24", date);
            Assert.Equal("09:30", time);
            Assert.Equal("--:--:--", last);
            // With type 1, last is read from byte 22 and date becomes "--/--/--"; the count in
            // bytes 4 and 5 is read either way.
            reply[3] = 1;
            Encoding.ASCII.GetBytes("10:11:12", 0, 8, reply, 22);
            Assert.Equal(1, USBCOMMClass.GetCVRDischargeStringInfoResults(reply, out readings, out date, out time, out last));
            Assert.Equal("10:11:12", last);
            Assert.Equal("--/--/--", date);
            Assert.Equal(272, readings);
            Assert.Equal(0, USBCOMMClass.GetCVRDischargeStringInfoResults(Reply(0x84), out readings, out date, out time, out last));
        }

        [Fact]
        public void StringStatistics()
        {
            // String 8 goes out as group 1, index 0.
            Assert.Equal(new Byte[] { 0x87, 1, 0 }, ObteRiaTests.Slice(USBCOMMClass.GetOneStrStatsCommand(8), 1, 3));
            String vmax, vmaxc, vmin, vminc, vavg, vsum, sgmax, sgmaxc, sgmin, sgminc, sgavg, tmax, tmaxc, tmin, tminc, tavg;

            // Byte 2 set to 1 gives voltage fields. From byte 4 the test places a six-byte
            // maximum, a three-byte cell, a six-byte minimum, a three-byte cell, a six-byte
            // average and the sum. NUL padding is cut off and the specific-gravity fields stay
            // empty.
            Byte[] reply = Text(0x87, 4, "12.50\0" + "03\0" + "11.90\0" + "07\0" + "12.20\0" + "146.4");
            reply[2] = 1;
            Assert.Equal(1, USBCOMMClass.GetOneStringStatsResults(reply, out vmax, out vmaxc, out vmin, out vminc, out vavg, out vsum,
                out sgmax, out sgmaxc, out sgmin, out sgminc, out sgavg, out tmax, out tmaxc, out tmin, out tminc, out tavg));
            Assert.Equal(new[] { "12.50", "03", "11.90", "07", "12.20", "146.4", "" }, new[] { vmax, vmaxc, vmin, vminc, vavg, vsum, sgmax });

            // With byte 2 left zero, the reply carries specific gravity and temperature: five-byte
            // values and three-byte cell numbers from byte 4, while the voltage fields stay empty.
            reply = Text(0x87, 4, "1.250" + "01\0" + "1.180" + "02\0" + "1.215" + "077.0" + "03\0" + "070.5" + "04\0" + "073.1");
            Assert.Equal(1, USBCOMMClass.GetOneStringStatsResults(reply, out vmax, out vmaxc, out vmin, out vminc, out vavg, out vsum,
                out sgmax, out sgmaxc, out sgmin, out sgminc, out sgavg, out tmax, out tmaxc, out tmin, out tminc, out tavg));
            Assert.Equal(new[] { "1.250", "01", "1.180", "02", "1.215", "077.0", "03", "070.5", "04", "073.1", "" },
                new[] { sgmax, sgmaxc, sgmin, sgminc, sgavg, tmax, tmaxc, tmin, tminc, tavg, vmax });

            // A wrong code returns 0 with empty fields. CleanString keeps only the text before the
            // first NUL, so "12.5\0\0x" gives "12.5".
            Assert.Equal(0, USBCOMMClass.GetOneStringStatsResults(Text(0x84, 4, "1.250"), out vmax, out vmaxc, out vmin, out vminc, out vavg, out vsum,
                out sgmax, out sgmaxc, out sgmin, out sgminc, out sgavg, out tmax, out tmaxc, out tmin, out tminc, out tavg));
            Assert.Equal("", sgmax);
            Assert.Equal("12.5", USBCOMMClass.CleanString("12.5\0\0x"));
        }

        [Fact]
        public void StringFileName()
        {
            // The name goes out as ASCII from byte 4; after the eight characters of "log1.adf"
            // come a zero byte and 0xFF.
            Byte[] sent = USBCOMMClass.SendOneFileNameCommand(10, "log1.adf");
            Assert.Equal(new Byte[] { 0x90, 1, 2 }, ObteRiaTests.Slice(sent, 1, 3));
            Assert.Equal("log1.adf", Encoding.ASCII.GetString(sent, 4, 8));
            Assert.Equal(new Byte[] { 0x00, 0xFF }, ObteRiaTests.Slice(sent, 12, 2));
            Assert.Equal(1, USBCOMMClass.SendOneFileNameResults(Reply(0x90)));
            Assert.Equal(0, USBCOMMClass.SendOneFileNameResults(Reply(0x91)));
            Assert.Equal(new Byte[] { 0x91, 0, 3 }, ObteRiaTests.Slice(USBCOMMClass.GetOneFilenameCommand(3), 1, 3));

            String name;
            // The name is kept only when it ends in ".adf" with something before it; "log1.txt"
            // and ".adf" give an empty name, but the parser still returns 1 because the code
            // matched.
            Assert.Equal(1, USBCOMMClass.GetOneFilenameResults(Text(0x91, 4, "log1.adf"), out name));
            Assert.Equal("log1.adf", name);
            Assert.Equal(1, USBCOMMClass.GetOneFilenameResults(Text(0x91, 4, "log1.txt"), out name));
            Assert.Equal("", name);
            Assert.Equal(1, USBCOMMClass.GetOneFilenameResults(Text(0x91, 4, ".adf"), out name));
            Assert.Equal("", name);
            Assert.Equal(0, USBCOMMClass.GetOneFilenameResults(Text(0x90, 4, "log1.adf"), out name));
        }

        /// <summary>
        /// Matches the signature the three page parsers share, so one loop can drive them all: the
        /// inputs are the running state from the previous page and the outputs are the next state.
        /// </summary>
        delegate Int32 PageResults(Byte[] INBuffer, Int32 linecount_in, Int32 pages_in, String str_in, String temp_in,
            out Int32 pages_out, out Int32 linecount_out, out String str_out, out String temp_out);

        [Fact]
        public void FileTransfers()
        {
            Assert.Equal(new Byte[] { 0x92, 1, 2 }, ObteRiaTests.Slice(USBCOMMClass.GetOneUSBData_FileCommand(10), 1, 3));
            Assert.Equal(new Byte[] { 0x96, 0, 44 }, ObteRiaTests.Slice(USBCOMMClass.GetOneUSBDischargeData_FileCommand(300), 1, 3));
            Assert.Equal(new Byte[] { 0x86, 1, 2 }, ObteRiaTests.Slice(USBCOMMClass.GetOneCDF_FileCommand(10), 1, 3));

            // The parsers and their reply codes are paired by index.
            PageResults[] transfers = { USBCOMMClass.GetOneUSBData_FileResults, USBCOMMClass.GetOneUSBDischarge_FileResults, USBCOMMClass.GetOneCDF_FileResults };
            Byte[] codes = { 0x92, 0x96, 0x86 };
            // 57 letters plus a newline make a 58-character line, and adding "B" makes the first
            // page's text exactly fill bytes 6 to 64.
            String first = new String('A', 57) + "\n";
            for (int t = 0; t < 3; t++)
            {
                // The second line starts on page 1 and ends on page 2.
                Byte[] page1 = Text(codes[t], 6, first + "B");
                Byte[] page2 = Text(codes[t], 6, "C\n");
                // Both fake pages carry 1 in byte 4, with their text from byte 6.
                page1[4] = page2[4] = 1;
                Int32 pages, lines;
                String text, temp;
                // Starting from zero pages, zero lines and empty strings, the complete line goes
                // to text and the unfinished "B" is held in temp.
                Assert.Equal(1, transfers[t](page1, 0, 0, "", "", out pages, out lines, out text, out temp));
                Assert.Equal(first, text);
                Assert.Equal("B", temp);
                // The first call's outputs go back in as inputs: temp "B" is joined with "C\n",
                // the line completes, and the counts reach 2 pages and 2 lines.
                transfers[t](page2, lines, pages, text, temp, out pages, out lines, out text, out temp);
                Assert.Equal(first + "BC\n", text);
                Assert.Equal(2, pages);
                Assert.Equal(2, lines);

                // A reply with another code passes the state through uncounted.
                Assert.Equal(1, transfers[t](Text(0x37, 6, "X\n"), lines, pages, text, "", out pages, out lines, out text, out temp));
                Assert.Equal(2, pages);
                Assert.Equal(first + "BC\n", text);
            }
        }

        [Fact]
        public void Deleting()
        {
            // Deleting string 8 sends group 1, index 0 and 0xFF; deleting the discharge test sends
            // zeros in bytes 2 and 3.
            Assert.Equal(new Byte[] { 0x89, 1, 0, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.GetDeleteOneStrCommand(8), 1, 4));
            Assert.Equal(new Byte[] { 0x98, 0, 0, 0xFF }, ObteRiaTests.Slice(USBCOMMClass.GetDeleteDischargeTest(), 1, 4));
            // Each delete parser returns 1 only for its own code and 0 for the other's.
            Assert.Equal(1, USBCOMMClass.GetDeleteOneStrResults(Reply(0x89)));
            Assert.Equal(0, USBCOMMClass.GetDeleteOneStrResults(Reply(0x98)));
            Assert.Equal(1, USBCOMMClass.GetDeleteDischargeTestResults(Reply(0x98)));
            Assert.Equal(0, USBCOMMClass.GetDeleteDischargeTestResults(Reply(0x89)));
        }

        [Fact]
        public void DischargeTestSetup()
        {
            // The three flags and fourteen strings come back through the parser in the same order:
            // load, sgInitial, sgFinal, then ical, fhi, flo, llo and the ten specific-gravity and
            // temperature limits.
            Byte[] sent = USBCOMMClass.SetDischargeTestSetup(true, false, true, "0123.4", "14.500", "", "10.250",
                "1.280", "1.100", "055.5", "", "", "1.150", "060.0", "010.0", "150.5", "");
            Assert.Equal(0x9A, sent[1]);
            Assert.Equal(1, USBCOMMClass.SetDischargeTestSetupResults(Reply(0x9A)));
            Assert.Equal(0, USBCOMMClass.SetDischargeTestSetupResults(Reply(0x99)));
            // The read command carries 0x00 in byte 2 after code 0x99, and the set is confirmed by
            // 0x9A.
            Assert.Equal(new Byte[] { 0x99, 0x00 }, ObteRiaTests.Slice(USBCOMMClass.GetDischargeTestSetupCommand(), 1, 2));

            // The device echoes the setup under code 0X99: what was set reads back.
            sent[1] = 0x99;
            Boolean load, sgInitial, sgFinal;
            String ical, fhi, flo, llo, isghi, isglo, ithi, itlo, fsghi, fsglo, fthi, ftlo, idchi, idclo;
            Assert.Equal(1, USBCOMMClass.GetDischargeTestSetupResults(sent, out load, out sgInitial, out sgFinal, out ical, out fhi, out flo, out llo,
                out isghi, out isglo, out ithi, out itlo, out fsghi, out fsglo, out fthi, out ftlo, out idchi, out idclo));
            Assert.Equal(new[] { true, false, true }, new[] { load, sgInitial, sgFinal });
            // The first four values lose their dots and take five characters: "0123.4" becomes
            // "01234", "14.500" becomes "14500" and the empty flo becomes "00000".
            Assert.Equal(new[] { "01234", "14500", "00000", "10250" }, new[] { ical, fhi, flo, llo });
            // The other ten keep their dots; empty ones come back as "000.0", except fsghi, which
            // comes back as "2.000".
            Assert.Equal(new[] { "1.280", "1.100", "055.5", "000.0", "2.000", "1.150", "060.0", "010.0", "150.5", "000.0" },
                new[] { isghi, isglo, ithi, itlo, fsghi, fsglo, fthi, ftlo, idchi, idclo });

            // A wrong code returns 0 with the flags false and the strings empty.
            Assert.Equal(0, USBCOMMClass.GetDischargeTestSetupResults(Reply(0x9A), out load, out sgInitial, out sgFinal, out ical, out fhi, out flo, out llo,
                out isghi, out isglo, out ithi, out itlo, out fsghi, out fsglo, out fthi, out ftlo, out idchi, out idclo));
            Assert.False(load);
            Assert.Equal("", idchi);
        }

        [Fact]
        public void BootloaderInThisPart()
        {
            // Runs the ObteRiaTests checks on this class's GetQueryDeviceResults and
            // GetProgramPicBuffer.
            ObteRiaTests.CheckQueryResults(USBCOMMClass.GetQueryDeviceResults);
            ObteRiaTests.CheckProgramRules(USBCOMMClass.GetProgramPicBuffer);
        }

        [Fact]
        public void Helpers()
        {
            // Runs the ObteRiaTests helper checks on AddClass.Add, MultiplyClass.Muliply and
            // Sub.StringToHex.
            ObteRiaTests.CheckHelpers(AddClass.Add, MultiplyClass.Muliply, Sub.StringToHex);
        }
    }
}
