/*
 * Packs a device's Ethernet settings into one byte block and parses them back. The block has three
 * parts: an interface block (7-byte header, one 14-byte address record per interface, then
 * NUL-separated UTF-8 names), a run of polling-channel records that each store their own length
 * and end in a name, and a fixed 20-byte SNTP block. Ethernet writes and reads these parts in that
 * order. The reader learns how many records and channels follow only from the InterfaceCount and
 * PollingChannelCount bytes of the header. Multi-byte numbers go through BitConverter, so they
 * follow the platform's byte order.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class EthernetInterface
    {
        /// <summary>
        /// Written as the first four bytes of the header; FromByteArray stores whatever it reads
        /// here but keeps the version 1 sizes.
        /// </summary>
        public uint Version { get; set; }
        /// <summary>
        /// Number of address records the header announces. ToByteArray sizes its buffer from this
        /// value but writes one record per entry of EthernetPoints, so the two must agree; the
        /// reader loops exactly this many times.
        /// </summary>
        public byte InterfaceCount { get; set; } = 2;
        /// <summary>
        /// Count of polling-channel records that Ethernet.FromByteArray reads after this block;
        /// Ethernet keeps no count of its own.
        /// </summary>
        public byte PollingChannelCount { get; set; } = 4;
        public byte GroupWorkMode { get; set; }
        public ObservableCollection<EthernetPoint> EthernetPoints { get; set; }
        /// <summary>
        /// Header length: 4 bytes of Version plus one byte each for InterfaceCount,
        /// PollingChannelCount and GroupWorkMode.
        /// </summary>
        public readonly int MinSectionSize = 7;
        public readonly int EthernetPointSize = 14;
        /// <summary>
        /// The version 1 branch and the field initializers both give 7 and 14, so every version
        /// gets the same sizes; EthernetPoints starts empty until GetDefaultConfig or FromByteArray
        /// fills it.
        /// </summary>
        public EthernetInterface(uint version = 1)
        {
            Version = version;
            if (version == 1)
            {
                MinSectionSize = 7;
                EthernetPointSize = 14;
            }
            EthernetPoints = new ObservableCollection<EthernetPoint>();
        }
        public byte[] ToByteArray()
        {
            // Each name is followed by a NUL, so an empty list still yields one NUL byte; for
            // names A and B the text is A\0B\0, four bytes.
            var allNames = String.Join("\0", EthernetPoints.Select(sp => sp.Name)) + '\0';
            var namesBytes = Encoding.UTF8.GetBytes(allNames);
            var offset = 0;
            // With InterfaceCount 2 and names A and B this is 7 + 2 * 14 + 4 = 39 bytes.
            var ret = new byte[MinSectionSize + (InterfaceCount * EthernetPointSize) + namesBytes.Length];
            // Header offsets: 0-3 Version, 4 InterfaceCount, 5 PollingChannelCount, 6
            // GroupWorkMode.
            Array.Copy(BitConverter.GetBytes(Version), 0, ret, 0, 4);
            ret[4] = InterfaceCount;
            ret[5] = PollingChannelCount;
            ret[6] = GroupWorkMode;
            offset += MinSectionSize;
            foreach (var ethernetPoint in EthernetPoints)
            {
                // Each record is 14 bytes and holds no name; the names go to the shared area after
                // the last record.
                var bytes = ethernetPoint.ToByteArray(Version);
                Array.Copy(bytes, 0, ret, offset, bytes.Length);
                offset += bytes.Length;
            }
            // The names fill the rest of the buffer exactly when the record count equals
            // InterfaceCount.
            Array.Copy(namesBytes, 0, ret, offset, namesBytes.Length);
            return ret;
        }
        
        /// <summary>
        /// Does not check bounds. The data must hold the header, InterfaceCount records and
        /// InterfaceCount NUL-terminated names, which may be empty.
        /// </summary>
        public static EthernetInterface FromByteArray(byte[] data, int offset)
        {
            // A fresh instance keeps the 7- and 14-byte sizes whatever Version is read below.
            var ret = new EthernetInterface();
            ret.Version = BitConverter.ToUInt32(data, offset);
            ret.InterfaceCount = data[offset + 4];
            ret.PollingChannelCount = data[offset + 5];
            ret.GroupWorkMode = data[offset + 6];
            offset += ret.MinSectionSize;
            for (var i = 0; i < ret.InterfaceCount; i++)
            {
                // Skip and Take copy one 14-byte slice, so EthernetPoint can parse it from index
                // 0.
                var sectionBytes = data.Skip(offset).Take(ret.EthernetPointSize).ToArray();
                ret.EthernetPoints.Add(EthernetPoint.FromByteArray(sectionBytes, 0));
                offset += ret.EthernetPointSize;
            }
            // Every byte after the records is decoded, including whatever follows this block in
            // data, such as polling channels. Splitting on NUL still puts the names first: A\0B\0
            // followed by other bytes gives A, B and then the rest, and only the first
            // InterfaceCount pieces are used.
            var namesBytes = data.Skip(offset).ToArray();
            var names = Encoding.UTF8.GetString(namesBytes)
                .Split('\0');
            for (int i = 0; i < ret.EthernetPoints.Count; ++i)
            {
                // Names are matched to records by position; if there are fewer pieces than
                // records, the index throws IndexOutOfRangeException.
                ret.EthernetPoints[i].Name = names[i];
            }
            return ret;
        }

        public static EthernetInterface GetDefaultConfig(uint version = 1)
        {
            var ret = new EthernetInterface(version);
            // With the default InterfaceCount of 2 this adds points 0 and 1, so the record count
            // equals InterfaceCount as ToByteArray needs.
            for (byte i = 0; i <= ret.InterfaceCount - 1; i++)
            {
                // Each name is a fixed prefix followed by the index; the address fields stay zero.
                ret.EthernetPoints.Add(
                    new EthernetPoint
                    {
                        Name = $"Уставка доп {i}",
                        InterfaceNumber = i
                    });
            } 
            return ret;
        }
    }
    /// <summary>
    /// One interface's address settings as a 14-byte record; Name is not part of it and is stored
    /// in EthernetInterface's names area.
    /// </summary>
    public class EthernetPoint
    {
        public byte InterfaceNumber { get; set; }
        public uint IPAddress { get; set; }
        public uint SubnetMask { get; set; }
        public uint GatewayIPAddress { get; set; }
        public byte DHCPFlag { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Fields are read in the order ToByteArray writes them (1 + 4 + 4 + 4 + 1 bytes), with
        /// offset passed by ref from one ArrayHelper call to the next.
        /// </summary>
        public static EthernetPoint FromByteArray(byte[] bytes, int offset)
        {
            return new EthernetPoint
            {
                InterfaceNumber = ArrayHelper.ReadByte(bytes, ref offset),
                IPAddress = ArrayHelper.ReadUInt32(bytes, ref offset),
                SubnetMask = ArrayHelper.ReadUInt32(bytes, ref offset),
                GatewayIPAddress = ArrayHelper.ReadUInt32(bytes, ref offset),  
                DHCPFlag = ArrayHelper.ReadByte(bytes, ref offset)
            };
        }

        public byte[] ToByteArray(uint version = 1)
        {
            // Layout: 0 InterfaceNumber, 1-4 IPAddress, 5-8 SubnetMask, 9-12 GatewayIPAddress, 13
            // DHCPFlag.
            var bytes = new byte[14];
            bytes[0] = InterfaceNumber;
            Array.Copy(BitConverter.GetBytes(IPAddress), 0, bytes, 1, 4);
            Array.Copy(BitConverter.GetBytes(SubnetMask), 0, bytes, 5, 4);
            Array.Copy(BitConverter.GetBytes(GatewayIPAddress), 0, bytes, 9, 4);
            bytes[13] = DHCPFlag;
            return bytes;
        }
    }

    /// <summary>
    /// One polling channel as a variable-length record: 24 fixed bytes, then ChannelPollName in
    /// UTF-8 with a closing NUL; the record stores its own total length.
    /// </summary>
    public class PollingChannel
    {
        public string Signature { get; set; } = "PChn";
        public string ChannelPollName { get; set; } = "AAA";
        /// <summary>
        /// Recomputed from the current name on every read: AAA encodes to 3 bytes plus a NUL,
        /// giving 28. The ushort cast wraps once the name plus NUL exceeds 65511 bytes.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                var namesBytes = Encoding.UTF8.GetBytes(ChannelPollName + '\0');
                return (ushort)(24 + namesBytes.Length);
            }
        }
        public byte ChannelNumber { get; set; }
        public byte EthernetInterfaceNumber { get; set; }
        public byte ApplicationProtocolCode { get; set; }
        public byte ModuleInstanceNumber { get; set; }
        public ushort TcpPort { get; set; }
        public uint ClientIpAddress { get; set; }
        public byte KeepAliveFlag { get; set; }
        public ushort KeepAliveInterval { get; set; }
        public ushort KeepAliveTime { get; set; }
        public byte KeepAliveProbes { get; set; }
        public byte SetupAllowanceFlag { get; set; }
        public byte TimeSyncFlag { get; set; }
        /// <summary>
        /// Reads the fixed fields at the offsets ToByteArray writes them; bytes 4-5 hold the stored
        /// length, which is read separately below.
        /// </summary>
        public static PollingChannel FromByteArray(byte[] bytes, int offset)
        {
            var ret = new PollingChannel
            {
                Signature = Encoding.UTF8.GetString(bytes, offset, 4),
                ChannelNumber = bytes[6 + offset],
                EthernetInterfaceNumber = bytes[7 + offset],
                ApplicationProtocolCode = bytes[8 + offset],
                ModuleInstanceNumber = bytes[9 + offset],
                TcpPort = BitConverter.ToUInt16(bytes, 10 + offset),
                ClientIpAddress = BitConverter.ToUInt32(bytes, 12 + offset),
                KeepAliveFlag = bytes[16 + offset],
                KeepAliveInterval = BitConverter.ToUInt16(bytes, 17 + offset),
                KeepAliveTime = BitConverter.ToUInt16(bytes, 19 + offset),
                KeepAliveProbes = bytes[21 + offset],
                SetupAllowanceFlag = bytes[22 + offset],
                TimeSyncFlag = bytes[23 + offset],
            };

            // The name spans storedLength - 24 bytes from offset 24, so a stored length below 24
            // makes GetString throw. Trimming drops the terminator: a 28-byte record holding AAA
            // and a NUL gives the name AAA, and FullLength gives 28 again.
            var storedLength = BitConverter.ToUInt16(bytes, 4 + offset);
            ret.ChannelPollName = Encoding.UTF8.GetString(bytes, 24 + offset, storedLength - 24).Trim('\0');
            return ret;
        }

        public byte[] ToByteArray()
        {
            var namesBytes = Encoding.UTF8.GetBytes(ChannelPollName + '\0');
            var ret = new byte[FullLength];
            // Only the first four UTF-8 bytes of Signature are copied; a signature that encodes to
            // fewer than four bytes makes Array.Copy throw.
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, ret, 0, 4);
            // FullLength is computed from the same name as namesBytes, so the stored length
            // matches the buffer size.
            Array.Copy(BitConverter.GetBytes(FullLength), 0, ret, 4, 2);
            ret[6] = ChannelNumber;
            ret[7] = EthernetInterfaceNumber;
            ret[8] = ApplicationProtocolCode;
            ret[9] = ModuleInstanceNumber;
            Array.Copy(BitConverter.GetBytes(TcpPort), 0, ret, 10, 2);
            Array.Copy(BitConverter.GetBytes(ClientIpAddress), 0, ret, 12, 4);            
            ret[16] = KeepAliveFlag;
            Array.Copy(BitConverter.GetBytes(KeepAliveInterval), 0, ret, 17, 2);
            Array.Copy(BitConverter.GetBytes(KeepAliveTime), 0, ret, 19, 2);
            ret[21] = KeepAliveProbes;
            ret[22] = SetupAllowanceFlag;
            ret[23] = TimeSyncFlag;

            // namesBytes fills the buffer from offset 24 to the end, with its NUL on the last
            // byte.
            Array.Copy(namesBytes, 0, ret, 24, namesBytes.Length);
            return ret;
        }
        public static ObservableCollection<PollingChannel> GetDefaultConfig(uint version = 1)
        {
            var ret = new ObservableCollection<PollingChannel>();
            // Four channels numbered 0 to 3, each 28 bytes with the default name; this matches
            // EthernetInterface's default PollingChannelCount of 4, which the reader uses to count
            // channels.
            for (byte ch = 0; ch <= 3; ch++)
                ret.Add(
                    new PollingChannel
                    {
                        ChannelNumber = ch
                    }
                    
                    );
            return ret;
        }
    }
    /// <summary>
    /// Main and backup time-server settings as a fixed 20-byte block that starts with a 4-byte
    /// signature.
    /// </summary>
    public class Sntp
    {
        public string Signature { get; set; } = "Sntp";
        public byte MainServerFlag { get; set; }
        public byte MainServerInterfaceNumber { get; set; }
        public ushort MainServerPort { get; set; } = 5555;
        public uint MainServerClientIpAddress { get; set; }
        public byte BackupServerFlag { get; set; }
        public byte BackupServerInterfaceNumber { get; set; }
        public ushort BackupServerPort { get; set; }
        public uint BackupServerClientIpAddress { get; set; }        
        public static Sntp FromByteArray(byte[] bytes, int offset)
        {
            // The signature is read first, so offset moves past it before the ArrayHelper reads.
            var signature = Encoding.UTF8.GetString(bytes, offset, 4);
            offset += 4;
            return new Sntp
            {
                Signature = signature,
                MainServerFlag = ArrayHelper.ReadByte(bytes, ref offset),
                MainServerInterfaceNumber = ArrayHelper.ReadByte(bytes, ref offset),
                MainServerPort = ArrayHelper.ReadUInt16(bytes, ref offset),
                MainServerClientIpAddress = ArrayHelper.ReadUInt32(bytes, ref offset),
                BackupServerFlag = ArrayHelper.ReadByte(bytes, ref offset),
                BackupServerInterfaceNumber = ArrayHelper.ReadByte(bytes, ref offset),
                BackupServerPort = ArrayHelper.ReadUInt16(bytes, ref offset),
                BackupServerClientIpAddress = ArrayHelper.ReadUInt32(bytes, ref offset),
            };
        }
        public byte[] ToByteArray()
        {
            // Layout: 0-3 signature, 4 main flag, 5 main interface, 6-7 main port, 8-11 main
            // address, then the same four fields for the backup server at 12-19.
            var ret = new byte[20];

            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, ret, 0, 4);

            ret[4] = MainServerFlag;
            ret[5] = MainServerInterfaceNumber;            
            Buffer.BlockCopy(BitConverter.GetBytes(MainServerPort), 0, ret, 6, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(MainServerClientIpAddress), 0, ret, 8, 4);


            ret[12] = BackupServerFlag;
            ret[13] = BackupServerInterfaceNumber;
            Buffer.BlockCopy(BitConverter.GetBytes(BackupServerPort), 0, ret, 14, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(BackupServerClientIpAddress), 0, ret, 16, 4);

            return ret;
        }
        /// <summary>
        /// Only the property defaults apply: signature Sntp, main port 5555, everything else zero.
        /// </summary>
        public static Sntp GetDefaultConfig(uint version = 1)
        {
            var ret = new Sntp
            {
            };
            return ret;
        }
    }

    /// <summary>
    /// The whole Ethernet section: interface block, polling channels and SNTP block, written and
    /// read back to back. EthernetInterface, PollChannel and Sntp must be set by FromByteArray or a
    /// GetDefaultConfig method before ToByteArray runs.
    /// </summary>
    public class Ethernet : IBodySection
    {
        public uint Version { get; set; }
        public EthernetInterface EthernetInterface;
        public ObservableCollection<PollingChannel> PollChannel;
        public Sntp Sntp;        
        private readonly int EthernetInterfaceMinSize = 21;
        private readonly int PChnMinSize = 24;
        private readonly int SNTPSize = 20;
        
        private readonly int MinSectionSize;
        public Ethernet(uint version)
        {
            Version = version;
            // The three sizes sum to 21 + 24 + 20 = 65 bytes.
            MinSectionSize = EthernetInterfaceMinSize + PChnMinSize + SNTPSize;
        }
        public Ethernet(byte address, uint version)
        {
            Version = version;
            MinSectionSize = EthernetInterfaceMinSize + PChnMinSize + SNTPSize;
        }

        public byte[] ToByteArray(uint version)
        {
            var allNames = String.Join("\0", EthernetInterface.EthernetPoints.Select(sp => sp.Name)) + '\0';
            var namesBytes = Encoding.UTF8.GetBytes(allNames);
            var PollChannelsLength = 0;
            foreach (var pc in PollChannel)
            {
                PollChannelsLength += pc.FullLength;
            }
            var offset = 0;
            // With names A and B (4 bytes), two records and four 28-byte channels: 7 + 28 + 4 +
            // 112 + 20 = 171. The record count comes from EthernetPoints.Count here but from
            // InterfaceCount inside EthernetInterface.ToByteArray, so the two must agree.
            var sizesAll = EthernetInterface.MinSectionSize + (EthernetInterface.EthernetPoints.Count * EthernetInterface.EthernetPointSize) + namesBytes.Length+PollChannelsLength+SNTPSize;
            var ret = new byte[sizesAll];
            // Each EthernetInterface.ToByteArray call builds a new array; all three calls give the
            // same content and length.
            Array.Copy(EthernetInterface.ToByteArray(),0,ret,0, EthernetInterface.ToByteArray().Length);
            offset += EthernetInterface.ToByteArray().Length;
            foreach (var pch in PollChannel)
            {
                var bytes = pch.ToByteArray();
                Array.Copy(bytes, 0, ret, offset, bytes.Length);
                offset += bytes.Length;
            }

            // SNTP goes last and exactly fills the remaining space, because SNTPSize and the
            // length of Sntp.ToByteArray are both 20.
            var bytesSntp = this.Sntp.ToByteArray();
            Array.Copy(bytesSntp, 0, ret, offset, bytesSntp.Length);
            return ret;
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            EthernetInterface = EthernetInterface.FromByteArray(bytes, offset);

            // Where the polling channels start is recomputed by encoding the parsed names again.
            // This gives the right offset only when the names round-trip exactly.
            var allNames = String.Join("\0", this.EthernetInterface.EthernetPoints.Select(sp => sp.Name)) + '\0';
            var namesBytes = Encoding.UTF8.GetBytes(allNames);
            offset += EthernetInterface.MinSectionSize+ EthernetInterface.EthernetPointSize*EthernetInterface.InterfaceCount+namesBytes.Length;
            PollChannel = new ObservableCollection<PollingChannel>();
            // PollingChannelCount from the parsed header sets how many channel records follow.
            for (int i = 0; i < EthernetInterface.PollingChannelCount; ++i)
            {
                PollChannel.Add(PollingChannel.FromByteArray(bytes, offset));
                // Advances by the length recomputed from the parsed name, not by the stored length
                // field; for a 28-byte record whose name reads back as AAA, the step is 28.
                offset += PollChannel[i].FullLength;
            }
            // The SNTP block is read right after the last channel; SUCCESS is returned whenever no
            // exception escapes.
            Sntp = Sntp.FromByteArray(bytes, offset);
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Builds the same defaults as GetDefaultConfig; the subsections use their own version 1
        /// defaults, and only Ethernet.Version takes the argument.
        /// </summary>
        public static Ethernet GetDefaultConfigExt(byte address = 1, uint version = 1)
        {
            return new Ethernet(address, version)
            {
                EthernetInterface = Sections.EthernetInterface.GetDefaultConfig(),
                PollChannel = PollingChannel.GetDefaultConfig(),
                Sntp = Sections.Sntp.GetDefaultConfig(),
            };
        }
        public static Ethernet GetDefaultConfig(uint version = 1)
        {
            return new Ethernet(version)
            {
                EthernetInterface = Sections.EthernetInterface.GetDefaultConfig(),
                PollChannel = PollingChannel.GetDefaultConfig(),
                Sntp = Sections.Sntp.GetDefaultConfig(),
            };
        }
    }
}
