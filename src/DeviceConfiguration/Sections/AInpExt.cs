/*
 * Converts an analog-input section body to and from bytes. The layout is a 2-byte record count,
 * that many fixed-size AInput records, and then the records' names as UTF-8 text, each ending in a
 * zero byte. FromByteArray adds the records to AInputs in stored order, and sets names only when
 * the name block splits into exactly one piece per record. ToByteArray writes the same layout from
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class AInpExt : IBodySection
    {
        public uint Version { get; set; } = 1;

        public ushort Count { get; set; }

        /// <summary>
        /// Width of the leading record count; records start right after it.
        /// </summary>
        private int MinSectionSize = 2;
        public List<AInput> AInputs { get; set; }
        private int SetAInputSize = AInput.STRUCT_SIZE;

        public AInpExt(byte address, uint version)
        {
            Version = version;
            AInputs = new List<AInput>();
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The sum is widened to long so that a large offset plus size cannot wrap past the
            // bounds check.
            if (bytes == null || offset < 0 || size < MinSectionSize || (long)offset + size > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            Count = BitConverter.ToUInt16(bytes, offset);
            // All records must fit after the count: with size 30 only 28 bytes remain, so a count
            // of 3 (33 bytes) fails here.
            if ((long)Count * SetAInputSize > size - MinSectionSize)
                return CfgResultCode.INVALID_ARGUMENTS;
            offset += MinSectionSize;
            for (int i = 0; i < Count; i++)
            {
                var sp = AInput.FromByteArray(bytes, offset);
                AInputs.Add(sp);
                offset += SetAInputSize;
            }
            // Length of the name block without its final zero byte, so Split gives one piece per
            // record: names "A" and "B" are stored as "A\0B\0" (4 bytes), trimmed to "A\0B" and
            // split into two.
            int currentSize = size - MinSectionSize - (AInputs.Count * SetAInputSize) - 1;

            if (currentSize > 0)
            { 
                var names = Encoding.UTF8.GetString(bytes, offset, currentSize).Split('\0');
                // If the piece count differs from Count, no names are assigned and every record
                // keeps its default empty name.
                if (names != null && Count == names.Length)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        AInputs[i].Name = names[i];
                    }
                }
            }
                
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version)
        {
            var name = string.Join("\0", AInputs.Select(sp => sp.Name)) + '\0';
            byte[] arr_name = Encoding.UTF8.GetBytes(name);

            byte[] result = new byte[MinSectionSize + (AInputs.Count * SetAInputSize) + arr_name.Length];
            // AInputs.Count is written, so the header that readers trust matches the list.
            Array.Copy(BitConverter.GetBytes((ushort)AInputs.Count), 0, result, 0, 2);
            int ind = MinSectionSize;
            foreach (var item in AInputs)
            {
                byte[] data = item.ToByteArray();
                Array.Copy(data, 0, result, ind, data.Length);
                ind += data.Length;
            }
            Array.Copy(arr_name, 0, result, ind, arr_name.Length);
            return result;
        }

        /// <summary>
        /// Builds five records with Number left at 0: Ids 1 to 3 with numbered display names, then
        /// Ids 5 and 15 marked IsUsed.
        /// </summary>
        public static AInpExt GetDefaultConfig(byte address, uint version = 1)
        {
            AInpExt result = new AInpExt(address, version);

            for (ushort i = 1; i <= 3; i++)
            {
                result.AInputs.Add(new AInput() { Id = i, Name = string.Format("Аналоговый вход - {0}", i) });
            }
            result.AInputs.Add(new AInput() { Id = 5, Name = "", IsUsed = 0x01 });
            result.AInputs.Add(new AInput() { Id = 15, Name = "qwer", IsUsed = 0x01 });

            result.Count = (ushort)result.AInputs.Count;
            return result;
        }
    }
}
