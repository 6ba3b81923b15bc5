/*
 * Converts a variable-length element record to and from bytes: 11 fixed bytes (a type byte, a
 * 32-bit address, two single bytes, a 32-bit signal id), then the name as UTF-8 with a trailing
 * zero.
 */
using DeviceConfiguration;
using DeviceConfiguration.Utils;
using System;
using System.Text;

namespace Configuration.Sections
{
    public class ElementTUData : ICardDataElement
    {
        public byte ElementType { get; set; } = 0x03;

        /// <summary>
        /// The size is 11 fixed bytes plus the encoded name and its terminator, so the default name
        /// gives 11 + 10 = 21.
        /// </summary>
        public int FullLength
        {
            get
            {
                byte[] bytesName = Encoding.UTF8.GetBytes(Name + '\0');
                return (ushort)(1 + 4 + 1 + 1 + 4 + bytesName.Length);
            }
        }

        public string Name { get; set; } = "ElementTU";

        public uint Address { get; set; }

        public byte AsduCommandType { get; set; }

        public byte PulseDurationCode { get; set; }

        public uint SignalId { get; set; }

        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            ElementType = bytes[offset + 0];
            Address = BitConverter.ToUInt32(bytes, offset + 1);
            AsduCommandType = bytes[offset + 5];
            PulseDurationCode = bytes[offset + 6];
            SignalId = BitConverter.ToUInt32(bytes, offset + 7);
            // The name's byte count comes from ArrayHelper.CalculateStringLength, which starts at
            // the first byte after the fixed part.
            var stringLength = ArrayHelper.CalculateStringLength(bytes, offset + 11);
            Name = Encoding.UTF8.GetString(bytes, offset + 11, stringLength);
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            var bytes = new byte[FullLength];
            bytes[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(Address), 0, bytes, 1, 4);
            bytes[5] = AsduCommandType;
            bytes[6] = PulseDurationCode;
            Array.Copy(BitConverter.GetBytes(SignalId), 0, bytes, 7, 4);
            // The name fills bytes 11 onward, and its appended zero lands in the array's last
            // byte.
            Encoding.UTF8.GetBytes(Name + '\0').CopyTo(bytes, 11);
            return bytes;
        }
    }
}
