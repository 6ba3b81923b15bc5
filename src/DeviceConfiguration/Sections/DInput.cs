/*
 * Holds one discrete-input record as an 11-byte block: Number at bytes 0–1, Id at 2–5, IsUsed at
 * 6, Tresp at 7–8 and Treturn at 9–10, in BitConverter's machine byte order. Name is not in the
 * block; DInpExt stores all names after the records.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class DInput
    {
        public ushort Number { get; set; }
        public uint Id { get; set; }
        public byte IsUsed { get; set; }
        public string Name { get; set; } = "";
        public ushort Tresp { get; set; }
        public ushort Treturn { get; set; }

        public static DInput FromByteArray(byte[] bytes, int offset)
        {
            return new DInput()
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
                Tresp = BitConverter.ToUInt16(bytes, 7 + offset),
                Treturn = BitConverter.ToUInt16(bytes, 9 + offset)
            };
        }
        public byte[] ToByteArray()
        {
            // The literal 11 must stay equal to DInpExt's record size, or records written here
            // will be read at shifted offsets.
            var result = new byte[11];
            Array.Copy(BitConverter.GetBytes(Number), 0, result, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, result, 2, 4);
            result[6] = IsUsed;
            Array.Copy(BitConverter.GetBytes(Tresp), 0, result, 7, 2);
            Array.Copy(BitConverter.GetBytes(Treturn), 0, result, 9, 2);
            return result;
        }
    }
}
