/*
 * Holds one analog output and converts it to and from a fixed 24-byte record. Number (2 bytes)
 * sits at 0, Id (4 bytes) at 2, IsUsed and InvalidSignalAction at 6 and 7, and four
 * single-precision limits at 8, 12, 16 and 20. Name is not part of the record; AOutExt stores it
 * separately. Multi-byte values use BitConverter's byte order, which is the host's.
 */
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class AOutput
    {
        public const int STRUCT_SIZE = 0x18;
        
        public UInt16 Number { get; set; }

        public UInt32 Id { get; set; }

        public byte IsUsed { get; set; }

        public byte InvalidSignalAction { get; set; }

        public float ControlSignalLowerLimit { get; set; }

        public float ControlSignalUpperLimit { get; set; }

        public float OutputCurrentLowerLimit { get; set; }

        public float OutputCurrentUpperLimit { get; set; }

        public string Name { get; set; } = "";

        /// <summary>
        /// Метод десериализации AOutput из массива байт
        /// </summary>
        public static AOutput FromByteArray(byte[] bytes, int offset)
        {
            // No bounds check is made here. The caller must ensure offset + 24 stays within bytes,
            // as AOutExt does with its size check.
            return new AOutput
            {
                Number = BitConverter.ToUInt16(bytes, offset + 0),
                Id = BitConverter.ToUInt32(bytes, offset + 2),
                IsUsed = bytes[offset + 6],
                InvalidSignalAction = bytes[offset + 7],
                ControlSignalLowerLimit = BitConverter.ToSingle(bytes, offset + 8),
                ControlSignalUpperLimit = BitConverter.ToSingle(bytes, offset + 12),
                OutputCurrentLowerLimit = BitConverter.ToSingle(bytes, offset + 16),
                OutputCurrentUpperLimit = BitConverter.ToSingle(bytes, offset + 20),
            };
        }

        public byte[] ToByteArray()
        {
            byte[] data = new byte[STRUCT_SIZE];
            Array.Copy(BitConverter.GetBytes(Number), 0, data, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, data, 2, 4);
            data[6] = IsUsed;
            data[7] = InvalidSignalAction;
            Array.Copy(BitConverter.GetBytes(ControlSignalLowerLimit), 0, data, 8, 4);
            Array.Copy(BitConverter.GetBytes(ControlSignalUpperLimit), 0, data, 12, 4);
            Array.Copy(BitConverter.GetBytes(OutputCurrentLowerLimit), 0, data, 16, 4);
            Array.Copy(BitConverter.GetBytes(OutputCurrentUpperLimit), 0, data, 20, 4);
            return data;
        }
    }
}
