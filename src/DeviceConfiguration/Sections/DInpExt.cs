/*
 * Converts a discrete-input section body to and from bytes. The layout is a 2-byte record count,
 * that many 11-byte DInput records, and then the names as UTF-8 text, each ending in a zero byte.
 * FromByteArray checks that the records fit, adds them to DInputs in order, and sets names only
 * when the name block splits into exactly Count pieces. ToByteArray writes the layout from the
 * current list, and GetDefaultConfig builds a sample list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class DInpExt : IBodySection
    {
        public uint Version { get; set; } = 1;

        public ushort Count { get; set; }

        private int MinSectionSize = 2;
        public List<DInput> DInputs { get; set; }
        /// <summary>
        /// Must equal the length DInput.ToByteArray produces, since parsing steps between records
        /// by this value.
        /// </summary>
        private int SetDInputSize = 11;

        public DInpExt(byte address, uint version) 
        {
            Version = version;
            // Version 1 sets the same sizes the field initializers already hold, so every version
            // uses a 2-byte count and 11-byte records.
            if(Version == 1)
            {
                MinSectionSize = 2;
                SetDInputSize = 11;
            }
            DInputs = new List<DInput>();
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < MinSectionSize || (long)offset + size > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            Count = BitConverter.ToUInt16(bytes, offset);
            // The long cast keeps Count times 11 from overflowing. For example, a size of 24
            // leaves 22 bytes, which fits two records but not three.
            if ((long)Count * SetDInputSize > size - MinSectionSize)
                return CfgResultCode.INVALID_ARGUMENTS;
            offset += MinSectionSize;
            for (int i = 0; i < Count; i++)
            {
                var sp = DInput.FromByteArray(bytes, offset);
                DInputs.Add(sp);
                offset += SetDInputSize;
            }
            // The final zero byte is dropped so Split yields exactly one piece per name. Five
            // names "a" to "e" take 10 bytes; 9 are decoded and give five pieces.
            int currentSize = size - MinSectionSize - (DInputs.Count * SetDInputSize) - 1;

            if (currentSize > 0)
            { 
                var names = Encoding.UTF8.GetString(bytes, offset, currentSize).Split('\0');
                // A piece count that differs from Count leaves every record with its default empty
                // name.
                if (names != null && Count == names.Length)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        DInputs[i].Name = names[i];
                    }
                }
            }
                
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version)
        {
            var name = string.Join("\0", DInputs.Select(sp => sp.Name)) + '\0';
            byte[] arr_name = Encoding.UTF8.GetBytes(name);

            byte[] result = new byte[MinSectionSize + (DInputs.Count * SetDInputSize) + arr_name.Length];
            // DInputs.Count is written, so the header matches the records.
            Array.Copy(BitConverter.GetBytes((ushort)DInputs.Count), 0, result, 0, 2);
            int ind = MinSectionSize;
            foreach (var item in DInputs)
            {
                byte[] data = item.ToByteArray();
                Array.Copy(data, 0, result, ind, data.Length);
                ind += data.Length;
            }
            Array.Copy(arr_name, 0, result, ind, arr_name.Length);
            return result;
        }

        /// <summary>
        /// Creates five records: Ids 1 to 3 with numbered names, then Ids 5 and 15 with IsUsed set.
        /// Count is set to match the list.
        /// </summary>
        public static DInpExt GetDefaultConfig(byte address, uint version = 1)
        {
            DInpExt result = new DInpExt(address, version);

            for (ushort i = 1; i <= 3; i++)
            {
                result.DInputs.Add(new DInput() { Id = i, Name = string.Format("Дискретный вход - {0}", i) });
            }
            result.DInputs.Add(new DInput() { Id = 5, Name = "", IsUsed = 0x01 });
            result.DInputs.Add(new DInput() { Id = 15, Name = "qwer", IsUsed = 0x01 });

            result.Count = (ushort)result.DInputs.Count;
            return result;
        }
    }
}
