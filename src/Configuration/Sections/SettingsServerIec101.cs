/*
 * Lays out the settings header of an IEC 101 server record. It holds a 4-byte signature, a 16-bit
 * total length, counts, address field lengths, timers and flags in fixed slots up to byte 33, then
 * the server name as zero-terminated UTF-8. FromByteArray uses the total length stored at byte 4
 * to work out the name's size. ServerIec101 relies on FullLength to step to the configuration
 * group that follows.
 */
using DeviceConfiguration;
using System;
using System.Text;

namespace Configuration.Sections
{
    public class SettingsServerIec101
    {
        public string Signature { get; set; } = "S101";

        /// <summary>
        /// The size is 34 fixed bytes plus the encoded name and its terminator, so the default
        /// "Server101" gives 34 + 10 = 44.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] bytesName = Encoding.UTF8.GetBytes(ServerName + '\0');
                return (ushort)(4 + 2 + 1 + 2 + 2 + 2 + 2 + 1 + 1 + 1 + 1 + 2 + 2 + 2 + 2 + 2 + 2 + 1 + 1 + 1 + bytesName.Length);
            }
        }

        public byte ServerNumber { get; set; }

        public ushort ParameterGroupCount { get; set; }

        /// <summary>
        /// ToByteArray fills this slot from its TSCount argument, not from this property.
        /// </summary>
        public ushort TCElementCount { get; set; }

        public ushort TIElementCount { get; set; }

        public ushort TUElementCount { get; set; }

        public byte ChannelLevelAddressLength { get; set; }

        public byte ASDUCommonAddressLength { get; set; }

        public byte COTLength { get; set; }

        public byte IOAAddressLength { get; set; }

        public ushort CommonAddress { get; set; }

        public ushort GeneralSurveyFrequency { get; set; }

        public ushort ConfirmationTimeout { get; set; }

        public ushort RetransmissionTimeout { get; set; }

        public ushort SessionTerminationTimeout { get; set; }

        public ushort ExpectedSynchronizationTime { get; set; }

        public string ServerName { get; set; } = "Server101";

        public byte TimeZoneAccounting { get; set; }

        public byte OneByteConfirmationFlag { get; set; }

        public byte TransmissionBufferClearance { get; set; }

        /// <summary>
        /// Returns SUCCESS without checking the signature or the version.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            Signature = Encoding.UTF8.GetString(bytes, offset + 0, 4);
            ServerNumber = bytes[offset + 6];
            ParameterGroupCount = BitConverter.ToUInt16(bytes, offset + 7);
            TCElementCount = BitConverter.ToUInt16(bytes, offset + 9);
            TIElementCount = BitConverter.ToUInt16(bytes, offset + 11);
            TUElementCount = BitConverter.ToUInt16(bytes, offset + 13);
            ChannelLevelAddressLength = bytes[offset + 15];
            ASDUCommonAddressLength = bytes[offset + 16];
            COTLength = bytes[offset + 17];
            IOAAddressLength = bytes[offset + 18];
            CommonAddress = BitConverter.ToUInt16(bytes, offset + 19);
            GeneralSurveyFrequency = BitConverter.ToUInt16(bytes, offset + 21);
            ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 23);
            RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 25);
            SessionTerminationTimeout = BitConverter.ToUInt16(bytes, offset + 27);
            ExpectedSynchronizationTime = BitConverter.ToUInt16(bytes, offset + 29);
            TimeZoneAccounting = bytes[offset + 31];
            OneByteConfirmationFlag = bytes[offset + 32];
            TransmissionBufferClearance = bytes[offset + 33];
            // The stored total length minus the 34 fixed bytes gives the name's byte count with
            // its zero terminator, and Trim('\0') then removes the terminator. For example, a
            // stored value of 44 means the name spans 10 bytes. A stored length below 34 makes the
            // count negative, and GetString throws.
            var stringLength = BitConverter.ToUInt16(bytes, offset + 4);
            ServerName = Encoding.UTF8.GetString(bytes, 34 + offset, stringLength - 34).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// The three counts are cast to ushort, so any value above 65535 keeps only its low 16
        /// bits.
        /// </summary>
        public byte[] ToByteArray(int TSCount, int TICount, int TUCount)
        {
            var bytes = new byte[FullLength];
            // Signature must encode to at least 4 UTF-8 bytes, or Array.Copy throws; any bytes
            // after the fourth are dropped.
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, bytes, 0, 4);
            // The length field holds the full record size including the name, and the reader uses
            // it to find how long the name is.
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 4, 2);
            bytes[6] = ServerNumber;
            Array.Copy(BitConverter.GetBytes(ParameterGroupCount), 0, bytes, 7, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TSCount), 0, bytes, 9, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TICount), 0, bytes, 11, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TUCount), 0, bytes, 13, 2);
            bytes[15] = ChannelLevelAddressLength;
            bytes[16] = ASDUCommonAddressLength;
            bytes[17] = COTLength;
            bytes[18] = IOAAddressLength;
            Array.Copy(BitConverter.GetBytes(CommonAddress), 0, bytes, 19, 2);
            Array.Copy(BitConverter.GetBytes(GeneralSurveyFrequency), 0, bytes, 21, 2);
            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, bytes, 23, 2);
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, bytes, 25, 2);
            Array.Copy(BitConverter.GetBytes(SessionTerminationTimeout), 0, bytes, 27, 2);
            Array.Copy(BitConverter.GetBytes(ExpectedSynchronizationTime), 0, bytes, 29, 2);
            bytes[31] = TimeZoneAccounting;
            bytes[32] = OneByteConfirmationFlag;
            bytes[33] = TransmissionBufferClearance;
            Encoding.UTF8.GetBytes(ServerName + '\0').CopyTo(bytes, 34);
            return bytes;
        }
    }
}
