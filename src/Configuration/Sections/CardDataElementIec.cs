/*
 * Holds one fixed 11-byte record for a signal element and converts it to and from bytes. The
 * record is a type byte, two 32-bit values in BitConverter's host byte order, then two single
 * bytes. ServerIec101 and ServerIec104 read these records back to back, stepping 11 bytes each
 * time.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System;
using System.Text;

namespace Configuration.Sections
{
    public class CardDataElementIec
    {
        public byte ElementTypeIdentifier { get; set; }

        public uint ElementAddress { get; set; }

        public uint UniqueSignalIdentifier { get; set; }

        public byte ActivityIndicator { get; set; }

        // Идентификатор группы. Для привязки к группе конфигурации сервера.
        public byte GroupIdentifier { get; set; }

        /// <summary>
        /// Reads bytes offset through offset+10 without checking the array length, ignores version
        /// and returns SUCCESS.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            ElementTypeIdentifier = bytes[offset + 0];
            ElementAddress = BitConverter.ToUInt32(bytes, offset + 1);
            UniqueSignalIdentifier = BitConverter.ToUInt32(bytes, offset + 5);
            ActivityIndicator = bytes[offset + 9];
            GroupIdentifier = bytes[offset + 10];
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            var bytes = new byte[1 + 4 + 4 + 1 + 1];
            bytes[0] = ElementTypeIdentifier;
            Array.Copy(BitConverter.GetBytes(ElementAddress), 0, bytes, 1, 4);
            Array.Copy(BitConverter.GetBytes(UniqueSignalIdentifier), 0, bytes, 5, 4);
            bytes[9] = ActivityIndicator;
            bytes[10] = GroupIdentifier;
            return bytes;
        }
    }
}
