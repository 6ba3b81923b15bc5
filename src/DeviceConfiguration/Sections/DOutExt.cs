/*
 * Converts a discrete-output section body to and from bytes. The layout is a 2-byte record count,
 * that many fixed-size DOutput records, and then each output's name as UTF-8 ending in a zero
 * byte. FromByteArray validates the count against the body size before reading, and assigns names
 * only when their number matches Count. ToByteArray writes the layout back from DOutputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class DOutExt : IBodySection
    {
        public uint Version { get; set; } = 1;

        public ushort Count { get; set; }

        private int MinSectionSize = 2;
        public List<DOutput> DOutputs { get; set; }
        private int SetDOutputSize = DOutput.STRUCT_SIZE;

        public DOutExt(byte address, uint version)
        {
            Version = version;
            DOutputs = new List<DOutput>();
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < MinSectionSize || (long)offset + size > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            Count = BitConverter.ToUInt16(bytes, offset);
            // Records must fit after the count: a 20-byte body leaves 18 bytes, enough for exactly
            // two 9-byte records.
            if ((long)Count * SetDOutputSize > size - MinSectionSize)
                return CfgResultCode.INVALID_ARGUMENTS;
            offset += MinSectionSize;
            for (int i = 0; i < Count; i++)
            {
                var sp = DOutput.FromByteArray(bytes, offset);
                DOutputs.Add(sp);
                offset += SetDOutputSize;
            }
            // The trailing zero byte is excluded so the names split one per record; an empty list
            // written as 3 bytes gives 3-2-0-1 = 0 here, so the name step is skipped.
            int currentSize = size - MinSectionSize - (DOutputs.Count * SetDOutputSize) - 1;

            if (currentSize > 0)
            { 
                var names = Encoding.UTF8.GetString(bytes, offset, currentSize).Split('\0');
                // On a mismatch between the piece count and Count, names are left as the empty
                // default.
                if (names != null && Count == names.Length)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        DOutputs[i].Name = names[i];
                    }
                }
            }
                
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version)
        {
            var name = string.Join("\0", DOutputs.Select(sp => sp.Name)) + '\0';
            byte[] arr_name = Encoding.UTF8.GetBytes(name);

            byte[] result = new byte[MinSectionSize + (DOutputs.Count * SetDOutputSize) + arr_name.Length];
            // DOutputs.Count is written, so the header matches the records.
            Array.Copy(BitConverter.GetBytes((ushort)DOutputs.Count), 0, result, 0, 2);
            int ind = MinSectionSize;
            foreach (var item in DOutputs)
            {
                byte[] data = item.ToByteArray();
                Array.Copy(data, 0, result, ind, data.Length);
                ind += data.Length; 
            }
            Array.Copy(arr_name, 0, result, ind, arr_name.Length);
            return result;
        }

        /// <summary>
        /// Returns a section with no outputs and Count 0; ToByteArray then writes a zero count plus
        /// one zero byte, 3 bytes in total.
        /// </summary>
        public static DOutExt GetDefaultConfig(byte address, uint version = 1)
        {
            DOutExt result = new DOutExt(address, version);
            result.Count = (ushort)result.DOutputs.Count;
            return result;
        }
    }
}
