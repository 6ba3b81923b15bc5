/*
 * Holds one analog-input record as a fixed 11-byte block: Number at bytes 0–1, Id at 2–5, IsUsed
 * at 6 and TFilter at 7–10, using BitConverter's machine byte order. Name is not part of the
 * block; the enclosing section stores names after all records.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class AInput
    {
        /// <summary>
        /// AInpExt steps between records by this value, so it must match the offsets used in both
        /// methods.
        /// </summary>
        public const int STRUCT_SIZE = 11;
        public ushort Number { get; set; }
        public uint Id { get; set; }
        public byte IsUsed { get; set; }
        public uint TFilter { get; set; }
        public string Name { get; set; } = "";

        public static AInput FromByteArray(byte[] bytes, int offset)
        {
            return new AInput()
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
                TFilter = BitConverter.ToUInt32(bytes, 7 + offset)
            };
        }
        public byte[] ToByteArray()
        {
            var result = new byte[STRUCT_SIZE];
            Array.Copy(BitConverter.GetBytes(Number), 0, result, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, result, 2, 4);
            result[6] = IsUsed;
            Array.Copy(BitConverter.GetBytes(TFilter), 0, result, 7, 4);
            return result;
        }
    }
}
