/*
 * Holds one transit output and converts it to and from a 6-byte record: a 16-bit Number at offset
 * 0 and a 32-bit Id at offset 2, in host byte order.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class TOutput
    {
        public const int STRUCT_SIZE = 0x06;

        public UInt16 Number { get; set; }

        public UInt32 Id { get; set; }

        /// <summary>
        /// Метод десериализации TOutput из массива байт
        /// </summary>
        public static TOutput FromByteArray(byte[] bytes, int offset)
        {
            // No bounds check here; TOutExt confirms the records fit before calling.
            return new TOutput
            {
                Number = BitConverter.ToUInt16(bytes, offset + 0),
                Id = BitConverter.ToUInt32(bytes, offset + 2)
            };
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <returns>Массив байт структуры</returns>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[STRUCT_SIZE];
            Array.Copy(BitConverter.GetBytes(Number), 0, data, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, data, 2, 4);
            return data;
        }
    }
}
