/*
 * Holds one address entry and converts it to and from a 6-byte record of unsigned 16-bit values,
 * in host byte order: AddrOffset at 0, DataId at 2 and DataTypeId at 4.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class FmmAddr
    {
        public const int STRUCT_SIZE = 0x6;

        public ushort AddrOffset { get; set; }

        public ushort DataId { get; set; }

        public ushort DataTypeId { get; set; }

        /// <summary>
        /// Метод десериализации FmmAddrSection из массива байт
        /// </summary>
        public static FmmAddr FromByteArray(byte[] bytes, int offset)
        {
            // No bounds check here; FmmAddrSection verifies that Count records fit before calling.
            return new FmmAddr
            {
                AddrOffset = BitConverter.ToUInt16(bytes, offset + 0),
                DataId = BitConverter.ToUInt16(bytes, offset + 2),
                DataTypeId = BitConverter.ToUInt16(bytes, offset + 4)
            };
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <returns>Массив байт структуры FmmAddr</returns>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[STRUCT_SIZE];
            Array.Copy(BitConverter.GetBytes(AddrOffset), 0, data, 0, 2);
            Array.Copy(BitConverter.GetBytes(DataId), 0, data, 2, 2);
            Array.Copy(BitConverter.GetBytes(DataTypeId), 0, data, 4, 2);
            return data;
        }
    }
}
