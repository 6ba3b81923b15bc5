/*
 * Converts a section made of back-to-back client records, each a settings header followed by
 * device records, each device a settings header followed by typed data elements. Every level
 * parses its header, uses a count from it to read its children, and advances by the byte length of
 * each child's own re-encoding rather than by a stored length. Writing walks the same tree and
 * fills each header's child count from the current collection size, so counts kept from a parse
 * are not reused on output. Each header starts with a 4-character signature and a total length
 * that includes its zero-terminated UTF-8 names.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    #region Section
    public class Iec101Cli : DeviceConfiguration.Sections.IBodySection
    {
        /// <summary>
        /// Parsed from and written to bytes in list order.
        /// </summary>
        public ObservableCollection<ClientIec101> ClientIec101s { get; set; } = new ObservableCollection<ClientIec101>();
        public uint Version { get; set; } = 1;
        public Iec101Cli(uint version)
        {
            Version = version;
        }

        public Iec101Cli(uint address, uint version)
        {
            Version = version;
        }

        /// <summary>
        /// Reads clients until size bytes are consumed; there is no stored client count, so the
        /// section length alone ends the loop.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            ClientIec101s.Clear();

            int parsedSize = 0;
            while (parsedSize < size)
            {
                ClientIec101 client = new ClientIec101();
                client.FromByteArray(bytes, offset + parsedSize);
                ClientIec101s.Add(client);
                // Advances by the client's re-encoded length, which relies on encoding reproducing
                // exactly the bytes read; e.g. a 24-byte header plus one 33-byte device moves
                // parsedSize by 57.
                parsedSize += client.ToByteArray().Length;
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Output is the plain concatenation of clients with no section-level header, which is
            // the shape FromByteArray walks.
            byte[] resultByteArray = new byte[0];
            foreach (ClientIec101 cseClient in ClientIec101s)
            {
                resultByteArray = resultByteArray.Concat(cseClient.ToByteArray()).ToArray();
            }
            return resultByteArray;
        }

        /// <summary>
        /// Builds six clients, each holding one default device with no data elements, all using the
        /// property defaults.
        /// </summary>
        public static Iec101Cli GetDefaultConfig(uint version = 1)
        {
            Iec101Cli result = new Iec101Cli(version);
            for (int i = 0; i < 6; i++)
            {
                ClientIec101 client = new ClientIec101();
                DeviceClient101 devClient = new DeviceClient101();
                client.DeviceClients.Add(devClient);
                result.ClientIec101s.Add(client);
            }
            return result;
        }
    }
    #endregion
    #region ClientIec101
    public class ClientIec101
    {
        public CommonSettingsClient101 CommonSettingsClient101 { get; set; } = new CommonSettingsClient101();
        public ObservableCollection<DeviceClient101> DeviceClients { get; set; } = new ObservableCollection<DeviceClient101>();

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            DeviceClients.Clear();

            int currentOffset = offset;
            // Header first, because its DeviceCount tells how many device records follow it.
            CommonSettingsClient101.FromByteArray(bytes, currentOffset);
            // FullLength is recomputed from the parsed ServerName, not taken from the stored
            // length field, so the two agree only when the stored name had a single terminating
            // zero byte.
            currentOffset += CommonSettingsClient101.FullLength;
            for(int i = 0; i < CommonSettingsClient101.DeviceCount; i++)
            {
                DeviceClient101 devClient = new DeviceClient101();
                devClient.FromByteArray(bytes, currentOffset);
                DeviceClients.Add(devClient);
                currentOffset += devClient.ToByteArray().Length;
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            // The device count comes from the collection, so the DeviceCount property is not used
            // when writing; more than 255 devices would wrap in the byte cast.
            byte[] resultByteArray = CommonSettingsClient101.ToByteArray((byte)DeviceClients.Count);
            foreach (DeviceClient101 devClient in DeviceClients)
            {
                resultByteArray = resultByteArray.Concat(devClient.ToByteArray()).ToArray();
            }
            return resultByteArray;
        }
    }
    #endregion
    #region CommonSettingsClient101
    public class CommonSettingsClient101
    {
        public string Signature { get; set; } = "C101";
        /// <summary>
        /// 14 fixed bytes plus the UTF-8 name and its zero byte; e.g. the default "Server101" gives
        /// 14 + 10 = 24.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] serverName = System.Text.Encoding.UTF8.GetBytes(ServerName + "\0");
                return (ushort)(14 + serverName.Length);
            }
        }

        public byte ClientNumber { get; set; }
        public byte DeviceCount { get; set; } // заполняется автоматически при записи
        public byte ChannelAddressLength { get; set; }
        public byte CommonAddressLength { get; set; }
        public byte COTLength { get; set; }
        public byte IOALength { get; set; }
        public ushort PollingPeriod { get; set; }
        public string ServerName { get; set; } = "Server101";

        /// <summary>
        /// Fixed layout: signature 0 to 3, FullLength 4 to 5, ClientNumber 6, DeviceCount 7, the
        /// four length bytes 8 to 11, PollingPeriod 12 to 13, name from 14.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            // The signature is read as 4 UTF-8 bytes and stored as it is, without comparison to
            // the default.
            Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            ushort fullLength = BitConverter.ToUInt16(bytes, offset + 4);
            ClientNumber = bytes[offset + 6];
            DeviceCount = bytes[offset + 7];
            ChannelAddressLength = bytes[offset + 8];
            CommonAddressLength = bytes[offset + 9];
            COTLength = bytes[offset + 10];
            IOALength = bytes[offset + 11];
            PollingPeriod = BitConverter.ToUInt16(bytes, offset + 12);
            // The name spans the rest of the stored length and zeros are trimmed from both ends;
            // e.g. a stored length of 24 yields 10 bytes that become "Server101".
            ServerName = System.Text.Encoding.UTF8.GetString(bytes, offset + 14, fullLength - 14).Trim(new char[]{'\0'});
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(byte deviceCount)
        {
            byte[] serverNameBytes = System.Text.Encoding.UTF8.GetBytes(ServerName + "\0");
            // Sized from FullLength, so the name copied at 14 ends exactly at the end of the
            // buffer.
            byte[] byteArray = new byte[FullLength];
            // Only the first 4 bytes of Signature are written; a signature shorter than 4 UTF-8
            // bytes makes this copy throw.
            Array.Copy(System.Text.Encoding.UTF8.GetBytes(Signature), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, byteArray, 4, 2);
            byteArray[6] = ClientNumber;
            byteArray[7] = deviceCount;
            byteArray[8] = ChannelAddressLength;
            byteArray[9] = CommonAddressLength;
            byteArray[10] = COTLength;
            byteArray[11] = IOALength;
            Array.Copy(BitConverter.GetBytes(PollingPeriod), 0, byteArray, 12, 2);
            serverNameBytes.CopyTo(byteArray, 14);

            return byteArray;
        }
    }
    #endregion
    #region DeviceClient101
    /// <summary>
    /// One device: a settings header followed by ElementCount data elements whose first byte
    /// selects their type.
    /// </summary>
    public class DeviceClient101
    {
        public DeviceSettings101 DeviceSettings101 { get; set; } = new DeviceSettings101();
        public ObservableCollection<ICardDataElement> CardDataElements { get; set; } = new ObservableCollection<ICardDataElement>();

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            CardDataElements.Clear();

            int currentOffset = offset;
            DeviceSettings101.FromByteArray(bytes, currentOffset);
            // As for the client header, the step is FullLength recomputed from the parsed values,
            // not the stored length field.
            currentOffset += DeviceSettings101.FullLength;
            for (int i = 0; i < DeviceSettings101.ElementCount; i++)
            {
                // The element's first byte is its type code: 1 reads an ElementTSData, 2 an
                // ElementTIData, 3 an ElementTUData, and each is then skipped by the length of its
                // re-encoding.
                switch (bytes[currentOffset])
                {
                    case 1:
                        ElementTSData tsData = new ElementTSData();
                        tsData.FromByteArray(bytes, currentOffset);
                        CardDataElements.Add(tsData);
                        currentOffset += tsData.ToByteArray().Length;
                        break;

                    case 2:
                        ElementTIData tiData = new ElementTIData();
                        tiData.FromByteArray(bytes, currentOffset);
                        CardDataElements.Add(tiData);
                        currentOffset += tiData.ToByteArray().Length;
                        break;

                    case 3:
                        ElementTUData tuData = new ElementTUData();
                        tuData.FromByteArray(bytes, currentOffset);
                        CardDataElements.Add(tuData);
                        currentOffset += tuData.ToByteArray().Length;
                        break;

                    default:
                        break;
                }
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            // The element count is taken from the collection and passed in, so the parsed
            // ElementCount is not what gets written.
            byte[] resultBytes = DeviceSettings101.ToByteArray((ushort)CardDataElements.Count);
            foreach (ICardDataElement dataEl in CardDataElements)
            {
                resultBytes = resultBytes.Concat(dataEl.ToByteArray()).ToArray();
            }
            return resultBytes;
        }
    }
    #endregion
    #region DeviceSettings101
    public class DeviceSettings101
    {
        public string Signature { get; set; } = "101D";
        /// <summary>
        /// 17 fixed bytes, one byte per polling group and per counter polling group, then
        /// DeviceName and ObjectName each with a zero byte; e.g. one polling group and names "AB"
        /// and "C" give 17 + 1 + 0 + 5 = 23.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] devName = System.Text.Encoding.UTF8.GetBytes(DeviceName + "\0" + ObjectName + "\0");
                return (ushort)(17 + PollingGroupCount + CounterPollingGroupCount + devName.Length);
            }
        }
        public ushort DeviceId { get; set; }
        public ushort DeviceAddress { get; set; }
        public byte TimeSyncFlag { get; set; }
        public byte PollingFlag { get; set; }
        public byte CounterPollingFlag { get; set; }
        /// <summary>
        /// Group counts are the array lengths cast to byte, so each array should hold at most 255
        /// entries for its count to match.
        /// </summary>
        public byte PollingGroupCount { get => (byte)PollingGroups.Length; }
        public byte CounterPollingGroupCount { get => (byte)CounterPollingGroups.Length; }
        public ushort ElementCount { get; set; }//filled up automatically before writing.
        public byte[] PollingGroups { get; set; } = new byte[0];
        public byte[] CounterPollingGroups { get; set; } = new byte[0];
        public string DeviceName { get; set; } = "Алтей";
        public string ObjectName { get; set; } = "МТ";

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            // Fixed layout: signature 0 to 3, FullLength 4 to 5, DeviceId 6 to 7, DeviceAddress 8
            // to 9, three flags 10 to 12, the two group counts 13 to 14, ElementCount 15 to 16,
            // polling groups from 17.
            Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            ushort fullLength = BitConverter.ToUInt16(bytes, offset + 4);
            DeviceId = BitConverter.ToUInt16(bytes, offset + 6);
            DeviceAddress = BitConverter.ToUInt16(bytes, offset + 8);
            TimeSyncFlag = bytes[offset + 10];
            PollingFlag = bytes[offset + 11];
            CounterPollingFlag = bytes[offset + 12];
            int pollingGrCnt = bytes[offset + 13];
            int counterPollingGrCnt = bytes[offset + 14];
            ElementCount = BitConverter.ToUInt16(bytes, offset + 15);

            PollingGroups = new byte[pollingGrCnt];
            for (int i = 0; i < pollingGrCnt; i++)
            {
                PollingGroups[i] = bytes[offset + 17 + i];
            }
            // offset moves past the fixed part and the polling groups so the counter groups and
            // names are read relative to it.
            offset += 17 + pollingGrCnt;
            CounterPollingGroups = new byte[counterPollingGrCnt];
            for (int i = 0; i < counterPollingGrCnt; i++)
            {
                CounterPollingGroups[i] = bytes[offset + i];
            }
            offset += counterPollingGrCnt;
            // The names take what remains of the stored length minus the final zero byte and are
            // split at the separating zero; with the 23-byte example, the 4 bytes AB, zero, C give
            // "AB" and "C".
            string[] tempStrings = System.Text.Encoding.UTF8.GetString(bytes, offset, fullLength - 17 - pollingGrCnt - counterPollingGrCnt - 1).Split('\0');
            DeviceName = tempStrings[0];
            ObjectName = tempStrings[1];
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(ushort countCardData)
        {
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(DeviceName + "\0" + ObjectName + "\0");
            // Sized from FullLength, so the groups and names end exactly at the end of the buffer.
            byte[] byteArray = new byte[FullLength];
            Array.Copy(System.Text.Encoding.UTF8.GetBytes(Signature), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, byteArray, 4, 2);
            Array.Copy(BitConverter.GetBytes(DeviceId), 0, byteArray, 6, 2);
            Array.Copy(BitConverter.GetBytes(DeviceAddress), 0, byteArray, 8, 2);
            byteArray[10] = TimeSyncFlag;
            byteArray[11] = PollingFlag;
            byteArray[12] = CounterPollingFlag;
            byteArray[13] = PollingGroupCount;
            byteArray[14] = CounterPollingGroupCount;
            // countCardData fills bytes 15 to 16 in place of ElementCount.
            Array.Copy(BitConverter.GetBytes(countCardData), 0, byteArray, 15, 2);
            int offset = 17;
            for (int i = 0; i < PollingGroupCount; i++)
            {
                byteArray[offset + i] = PollingGroups[i];
            }
            offset += PollingGroupCount;
            for (int i = 0; i < CounterPollingGroupCount; i++)
            {
                byteArray[offset + i] = CounterPollingGroups[i];
            }
            offset += CounterPollingGroupCount;
            nameBytes.CopyTo(byteArray, offset);
            return byteArray;
        }
    }
    #endregion
    #region ElementTSData
    /// <summary>
    /// Type-1 element: type byte, 4-byte FirstAddress, one-byte count, that many 4-byte signal ids,
    /// then one zero-terminated UTF-8 name per id.
    /// </summary>
    public class ElementTSData : ICardDataElement
    {
        public byte ElementType { get; set; } = 1;
        public uint FirstAddress { get; set; }
        /// <summary>
        /// The count follows SignalIds, and Names should hold the same number of entries, because
        /// the reader takes exactly one name per id.
        /// </summary>
        public byte AddressCount { get => (byte)SignalIds.Length; }
        public uint[] SignalIds { get; set; } = new uint[0];
        public string[] Names { get; set; } = new string[0];

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            ElementType = bytes[offset];
            FirstAddress = BitConverter.ToUInt32(bytes, offset + 1);
            int addrCount = bytes[offset + 5];
            SignalIds = new uint[addrCount];
            for (int i = 0; i < addrCount; i++)
            {
                SignalIds[i] = BitConverter.ToUInt32(bytes, offset + 6 + 4 * i);
            }
            // Skips the 6 fixed bytes and the id table; e.g. 3 ids move offset by 18.
            offset += 6 + 4 * addrCount;
            Names = new string[addrCount];
            for (int i = 0; i < addrCount; i++)
            {
                int nameLength = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
                Names[i] = System.Text.Encoding.UTF8.GetString(bytes, offset, nameLength);
                offset += nameLength + 1;   // +1 - for \0
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            // Every name, the last included, ends with a zero byte; with no names this still
            // yields one zero byte, so an empty element encodes to 7 bytes.
            string namesStr = string.Join("\0", Names) + "\0";
            byte[] arrNames = System.Text.Encoding.UTF8.GetBytes(namesStr);
            byte[] byteArr = new byte[6 + 4 * AddressCount + arrNames.Length];
            byteArr[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(FirstAddress), 0, byteArr, 1, 4);
            byteArr[5] = AddressCount;
            for (int i = 0; i < AddressCount; i++)
            {
                Array.Copy(BitConverter.GetBytes(SignalIds[i]), 0, byteArr, 6 + 4 * i, 4);
            }
            int pos = 6 + 4 * AddressCount;
            arrNames.CopyTo(byteArr, pos);
            return byteArr;
        }
    }
    #endregion
    #region ElementTIData
    /// <summary>
    /// Same layout and code as ElementTSData with a default type code of 2; the type byte read from
    /// the data replaces the default.
    /// </summary>
    public class ElementTIData : ICardDataElement
    {
        public byte ElementType { get; set; } = 2;
        public uint FirstAddress { get; set; }
        public byte AddressCount { get => (byte)SignalIds.Length; }
        public uint[] SignalIds { get; set; } = new uint[0];
        public string[] Names { get; set; } = new string[0];

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            ElementType = bytes[offset];
            FirstAddress = BitConverter.ToUInt32(bytes, offset + 1);
            int addrCount = bytes[offset + 5];
            SignalIds = new uint[addrCount];
            for (int i = 0; i < addrCount; i++)
            {
                SignalIds[i] = BitConverter.ToUInt32(bytes, offset + 6 + 4 * i);
            }
            offset += 6 + 4 * addrCount;
            Names = new string[addrCount];
            for (int i = 0; i < addrCount; i++)
            {
                int nameLength = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
                Names[i] = System.Text.Encoding.UTF8.GetString(bytes, offset, nameLength);
                offset += nameLength + 1;   // +1 - for \0
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            // Kept byte-identical to ElementTSData, so the two layouts have to change together.
            string namesStr = string.Join("\0", Names) + "\0";
            byte[] arrNames = System.Text.Encoding.UTF8.GetBytes(namesStr);
            byte[] byteArr = new byte[6 + 4 * AddressCount + arrNames.Length];
            byteArr[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(FirstAddress), 0, byteArr, 1, 4);
            byteArr[5] = AddressCount;
            for (int i = 0; i < AddressCount; i++)
            {
                Array.Copy(BitConverter.GetBytes(SignalIds[i]), 0, byteArr, 6 + 4 * i, 4);
            }
            int pos = 6 + 4 * AddressCount;
            arrNames.CopyTo(byteArr, pos);
            return byteArr;
        }
    }
    #endregion
}
