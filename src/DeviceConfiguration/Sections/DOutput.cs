/*
 * Holds one discrete-output record as a 9-byte block: Number at bytes 0–1, Id at 2–5, then one
 * byte each for IsUsed, DefaultValue and InvalidSignalAction. Multi-byte values use BitConverter's
 * machine byte order. Name is kept by DOutExt after the records.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class DOutput
    {
        public const int STRUCT_SIZE = 9;
        public ushort Number { get; set; }
        /// <summary>
        /// These initial values apply only to objects created directly; FromByteArray overwrites
        /// every stored field from the bytes.
        /// </summary>
        public uint Id { get; set; } = uint.MaxValue;
        public byte IsUsed { get; set; }
        public byte DefaultValue { get; set; } = 1;
        public byte InvalidSignalAction { get; set; }
        public string Name { get; set; } = ""; 

        public static DOutput FromByteArray(byte[] bytes, int offset)
        {
            return new DOutput()
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
                DefaultValue = bytes[7 + offset],
                InvalidSignalAction = bytes[8 + offset]
            };
        }
        public byte[] ToByteArray()
        {
            var result = new byte[STRUCT_SIZE];
            Array.Copy(BitConverter.GetBytes(Number), 0, result, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, result, 2, 4);
            result[6] = IsUsed;
            result[7] = DefaultValue;
            result[8] = InvalidSignalAction;
            return result;
        }
    }
}
