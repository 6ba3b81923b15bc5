/*
 * Stores serial line settings as fixed-size binary records. SerialLines packs a section as one
 * count byte, then that many 41-byte SerialLinesConfig records, then the line names as
 * NUL-separated UTF-8. It parses the same layout back and matches names to lines by position.
 * SerialLineExtConfig is a separate 29-byte record with its own field set and offsets, which
 * SerialLines does not use. Multi-byte fields go through BitConverter, so they follow the
 * platform's byte order.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// One line's settings as a 41-byte record; Name is not part of it and is stored in the
    /// SerialLines names area.
    /// </summary>
    public class SerialLinesConfig
    {
        public uint SpeedBOD { get; set; } = 115200;
        public byte DataBits { get; set; } = 8;
        public byte Parity { get; set; }
        public byte StopBits { get; set; } = 1;

        public byte ApplicationProtocolCode { get; set; }
        public byte InstanceNumber { get; set; }
        public ushort TransitionDelay { get; set; }
        public ushort ResponseTimeout { get; set; }
        public uint NextDeviceDelay { get; set; }
        public byte ModbusAddress { get; set; }
        public byte ModbusControlFlag { get; set; }
        public byte ModbusSyncFlag { get; set; }
        public ushort SyncPeriodicity { get; set; }
        public ushort TCPPort { get; set; }
        public byte ChannelAddressLength { get; set; } = 1;
        public byte ASDUAddressLength { get; set; } = 1;
        public byte COTLength { get; set; } = 1;
        public byte IOALength { get; set; } = 1;
        public byte IOAGeneralAddress { get; set; } = 1;
        public ushort GeneralPollPeriodicity { get; set; } = 300;
        public ushort ConfirmationTimeout { get; set; } = 50; 
        public ushort RetransmissionTimeout { get; set; } = 1000;  
        public ushort SessionBreakTimeout { get; set; } = 100; 
        public ushort ExpectedSyncTime { get; set; }
        public byte TimeZoneAccounting { get; set; } = 1; 
        public byte OneByteConfirmationFlag { get; set; } = 1;
        public byte BufferClearOnConnection { get; set; } = 1;
        public string Name { get; set; } = "";        
        public byte[] ToByteArray(uint version = 1)
        {
            // Layout: 0-3 SpeedBOD, 4-8 the single bytes from DataBits to InstanceNumber, 9-10
            // TransitionDelay, 11-12 ResponseTimeout, 13-16 NextDeviceDelay, 17-19 the Modbus
            // bytes, 20-21 SyncPeriodicity, 22-23 TCPPort, 24-28 the five bytes from
            // ChannelAddressLength to IOAGeneralAddress, 29-38 five ushort timers, 39
            // TimeZoneAccounting, 40 OneByteConfirmationFlag.
            var ret = new byte[41];
            Array.Copy(BitConverter.GetBytes(SpeedBOD), 0, ret, 0, 4);
            ret[4] = DataBits;
            ret[5] = Parity;
            ret[6] = StopBits;
            ret[7] = ApplicationProtocolCode;
            ret[8] = InstanceNumber;
            Array.Copy(BitConverter.GetBytes(TransitionDelay), 0, ret, 9, 2);
            Array.Copy(BitConverter.GetBytes(ResponseTimeout), 0, ret, 11, 2);
            Array.Copy(BitConverter.GetBytes(NextDeviceDelay), 0, ret, 13, 4);
            ret[17] = ModbusAddress;
            ret[18] = ModbusControlFlag;
            ret[19] = ModbusSyncFlag;
            Array.Copy(BitConverter.GetBytes(SyncPeriodicity), 0, ret, 20, 2);
            Array.Copy(BitConverter.GetBytes(TCPPort), 0, ret, 22, 2);
            ret[24] = ChannelAddressLength;
            ret[25] = ASDUAddressLength;
            ret[26] = COTLength;
            ret[27] = IOALength;
            ret[28] = IOAGeneralAddress;
            Array.Copy(BitConverter.GetBytes(GeneralPollPeriodicity), 0, ret, 29, 2);
            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, ret, 31, 2);
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, ret, 33, 2);
            Array.Copy(BitConverter.GetBytes(SessionBreakTimeout), 0, ret, 35, 2);
            Array.Copy(BitConverter.GetBytes(ExpectedSyncTime), 0, ret, 37, 2);
            ret[39] = TimeZoneAccounting;
            ret[40] = OneByteConfirmationFlag;
            return ret;
        }

        /// <summary>
        /// Reads the same offsets ToByteArray writes, with no bounds checks, so bytes must hold 41
        /// bytes from offset.
        /// </summary>
        public static SerialLinesConfig FromByteArray(byte[] bytes, int offset = 0)
        {
            return new SerialLinesConfig
            {
                SpeedBOD = BitConverter.ToUInt32(bytes, offset),
                DataBits = bytes[offset + 4],
                Parity = bytes[offset + 5],
                StopBits = bytes[offset + 6],
                ApplicationProtocolCode = bytes[offset + 7],
                InstanceNumber = bytes[offset + 8],
                TransitionDelay = BitConverter.ToUInt16(bytes, offset + 9),
                ResponseTimeout = BitConverter.ToUInt16(bytes, offset + 11),
                NextDeviceDelay = BitConverter.ToUInt32(bytes, offset+13),
                ModbusAddress = bytes[offset + 17],
                ModbusControlFlag = bytes[offset + 18],
                ModbusSyncFlag = bytes[offset + 19],
                SyncPeriodicity = BitConverter.ToUInt16(bytes, offset + 20),
                TCPPort = BitConverter.ToUInt16(bytes, offset+22),
                ChannelAddressLength = bytes[offset + 24],
                ASDUAddressLength = bytes[offset + 25],
                COTLength = bytes[offset + 26],
                IOALength = bytes[offset + 27],
                IOAGeneralAddress = bytes[offset + 28],
                GeneralPollPeriodicity = BitConverter.ToUInt16(bytes, offset + 29),
                ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 31),
                RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 33),
                SessionBreakTimeout = BitConverter.ToUInt16(bytes, offset + 35),
                ExpectedSyncTime = BitConverter.ToUInt16(bytes, offset + 37),
                TimeZoneAccounting = bytes[offset + 39],
                OneByteConfirmationFlag = bytes[offset + 40],
            };
        }
    }
    /// <summary>
    /// A section made of a count byte, Count records and a names area. The writer counts the list
    /// and the reader trusts Count, so Count should equal SerialLineConfigs.Count.
    /// </summary>
    public class SerialLines : IBodySection
    {
        public uint Version { get; set; } = 1;

        /// <summary>
        /// Only one byte of it is stored: the reader fills it from a single byte, and the writer
        /// stores the list length cast to byte, so 256 lines would be written as 0.
        /// </summary>
        public ushort Count { get; set; }
        public List<SerialLinesConfig> SerialLineConfigs { get; set; }
        /// <summary>
        /// Size of the count byte that opens the section.
        /// </summary>
        private int MinSectionSize = 1;
        /// <summary>
        /// Length of one SerialLinesConfig record.
        /// </summary>
        private int SetPointSize = 41;
        /// <summary>
        /// The version 1 branch and the initializers both give 1 and 41, so every version uses the
        /// same sizes; the list starts empty.
        /// </summary>
        public SerialLines(uint version)
        {
            Version = version;
            if (Version == 1)
            {
                MinSectionSize = 1;
                SetPointSize = 41;
            }
            SerialLineConfigs = new List<SerialLinesConfig>();
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Records are appended to SerialLineConfigs without clearing it, so this expects a
            // freshly constructed instance; any existing entries would also be counted in
            // nameSize.
            Count = bytes[offset];
            
            offset += MinSectionSize;
            for (int i = 0; i < Count; ++i)
            {
                // Records sit back to back: the first at offset + 1, the second at offset + 42.
                var lineConfig = SerialLinesConfig.FromByteArray(bytes, offset);
                SerialLineConfigs.Add(lineConfig);
                offset += SetPointSize;
            }
            // size is the whole section length; the final -1 leaves out the closing NUL, so
            // splitting gives one piece per line. Three unnamed lines written by ToByteArray give
            // size 1 + 123 + 3 = 127 and nameSize 2, and \0\0 splits into three empty names. With
            // no lines nameSize is 0 and names are skipped.
            var nameSize = size - MinSectionSize- SerialLineConfigs.Count * SetPointSize-1;
            if (nameSize > 0)
            {
                var splits = Encoding.UTF8
                .GetString(bytes, offset, nameSize)
                .Split('\0');
                // Names are applied only when the piece count equals Count; otherwise the lines
                // keep their current names, empty by default.
                if (splits != null && Count == splits.Length)
                {
                    for (var i = 0; i < Count; i++)
                    {
                        SerialLineConfigs[i].Name = splits[i];
                    }
                }
            }

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Each name is followed by a NUL, so N lines give at least N bytes here even when
            // every name is empty.
            var allNames = String.Join("\0", SerialLineConfigs.Select(sp => sp.Name)) + '\0';
            var buffer = Encoding.UTF8.GetBytes(allNames);

            // Sized from the list rather than from Count: three unnamed lines give 1 + 3 * 41 + 3
            // = 127 bytes.
            var ret = new byte[MinSectionSize + (SerialLineConfigs.Count * SetPointSize)+buffer.Length];
            ret[0] = (byte)SerialLineConfigs.Count;
            var offset = MinSectionSize;
            foreach (var lineConfig in SerialLineConfigs)
            {
                // Each record is 41 bytes whatever Version is passed.
                var bytes =  lineConfig.ToByteArray(Version);
                Array.Copy(bytes, 0, ret, offset, bytes.Length);
                offset += bytes.Length;
            }            
            // The names end the section, so its total is 1 + 41 * lines + name bytes, the size
            // FromByteArray expects.
            Array.Copy(buffer, 0, ret, offset, buffer.Length);            
            return ret;
        }

        public static SerialLines GetDefaultConfig(uint version = 1)
        {
            var ret = new SerialLines(version);
            // Three default lines. Count is kept equal to the list length.
            for (ushort i = 1; i <= 3; i++)
            {
                ret.SerialLineConfigs.Add(new SerialLinesConfig());
            }
            ret.Count = (ushort)ret.SerialLineConfigs.Count;
            return ret;
        }
    }

    /// <summary>
    /// A 29-byte line record with its own field set and offsets, separate from the 41-byte
    /// SerialLinesConfig layout; Name is not part of it.
    /// </summary>
    public class SerialLineExtConfig
    {
        public uint SpeedBOD { get; set; } = 115200;
        public byte DataBits { get; set; } = 8;
        public byte Parity { get; set; }
        public byte StopBits { get; set; } = 1;

        public byte ModbusAddress { get; set; } = 1;
        public byte ModbusControlFlag { get; set; } = 1;
        public byte ModbusSyncFlag { get; set; } = 1;
        public byte IEC101ServerFlag { get; set; } = 1;
        public byte ChannelAddressLength { get; set; } = 1;
        public byte ASDUAddressLength { get; set; } = 1;
        public byte COTLength { get; set; } = 1;
        public byte IOALength { get; set; } = 2;
        public byte IOAGeneralAddress { get; set; } = 1;
        public byte IEC101InstanceNumber { get; set; } = 1;

        public ushort ConfirmationTimeout { get; set; } = 50;
        public ushort RetransmissionTimeout { get; set; } = 1000;
        public ushort SessionBreakTimeout { get; set; } = 100;
        public ushort ExpectedSyncTime { get; set; }
        public byte TimeZoneAccounting { get; set; }
        public byte OneByteConfirmationFlag { get; set; }
        public byte BufferClearOnConnection { get; set; }

        public string Name { get; set; } = "";
        public byte[] ToByteArray()
        {
            // Fields fill bytes 0-27: 0-3 SpeedBOD, 4-6 line format, 7-9 the Modbus bytes, 10-16
            // the seven single bytes from IEC101ServerFlag to IEC101InstanceNumber, 17-24 four
            // ushort timeouts, 25-27 three flags. Byte 28 stays zero.
            var ret = new byte[29];
            Array.Copy(BitConverter.GetBytes(SpeedBOD), 0, ret, 0, 4);
            ret[4] = DataBits;
            ret[5] = Parity;
            ret[6] = StopBits;
            
            ret[7] = ModbusAddress;
            ret[8] = ModbusControlFlag;
            ret[9] = ModbusSyncFlag;

            ret[10] = IEC101ServerFlag;
            ret[11] = ChannelAddressLength;
            ret[12] = ASDUAddressLength;
            ret[13] = COTLength;
            ret[14] = IOALength;
            ret[15] = IOAGeneralAddress;
            ret[16] = IEC101InstanceNumber;


            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, ret, 17, 2);
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, ret, 19, 2);
            Array.Copy(BitConverter.GetBytes(SessionBreakTimeout), 0, ret, 21, 2);
            Array.Copy(BitConverter.GetBytes(ExpectedSyncTime), 0, ret, 23, 2);
            ret[25] = TimeZoneAccounting;
            ret[26] = OneByteConfirmationFlag;
            ret[27] = BufferClearOnConnection;
            return ret;
        }

        /// <summary>
        /// Reads bytes offset to offset + 27 at the offsets ToByteArray writes, with no bounds
        /// checks; byte 28 is not read.
        /// </summary>
        public static SerialLineExtConfig FromByteArray(byte[] bytes, int offset = 0)
        {
            return new SerialLineExtConfig
            {
                SpeedBOD = BitConverter.ToUInt32(bytes, offset),
                DataBits = bytes[offset + 4],
                Parity = bytes[offset + 5],
                StopBits = bytes[offset + 6],

                ModbusAddress = bytes[offset + 7],
                ModbusControlFlag = bytes[offset + 8],
                ModbusSyncFlag = bytes[offset + 9],

                IEC101ServerFlag = bytes[offset + 10],
                ChannelAddressLength = bytes[offset + 11],
                ASDUAddressLength = bytes[offset + 12],
                COTLength = bytes[offset + 13],
                IOALength = bytes[offset + 14],
                IOAGeneralAddress = bytes[offset + 15],
                IEC101InstanceNumber = bytes[offset + 16],

                ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 17),
                RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 19),
                SessionBreakTimeout = BitConverter.ToUInt16(bytes, offset + 21),
                ExpectedSyncTime = BitConverter.ToUInt16(bytes, offset + 23),
                TimeZoneAccounting = bytes[offset + 25],
                OneByteConfirmationFlag = bytes[offset + 26],
                BufferClearOnConnection = bytes[offset + 27],
            };
        }
    }
   
}
