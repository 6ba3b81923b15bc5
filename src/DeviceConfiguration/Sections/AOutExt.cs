/*
 * Reads and writes a section that lists analog outputs: a 2-byte count, that many fixed 24-byte
 * AOutput records, then the outputs' names as UTF-8 strings, each ended by a zero byte.
 * FromByteArray validates sizes before walking the records and then attaches names from the
 * trailing block. ToByteArray builds the same layout from the AOutputs list. GetDefaultConfig
 * fills a sample list of five outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class AOutExt : IBodySection
    {
        /// <summary>
        /// Версия внутреннего формата секции
        /// </summary>
        public uint Version { get; set; } = 1;

        /// <summary>
        /// Число задействованных аналоговых выходов
        /// </summary>
        public UInt16 Count { get; set; }

        /// <summary>
        /// Список аналоговых выходов устройства
        /// </summary>
        public List<AOutput> AOutputs { get; set; }

        /// <summary>
        /// Size of the leading count field; records start right after it.
        /// </summary>
        private int MinSectionSize = 0x02;
        private int SetAOutputSize = AOutput.STRUCT_SIZE;

        /// <summary>
        /// Конструктор класса AOutExt
        /// </summary>
        /// <param name="address">Порядковый адрес</param>
        /// <param name="version">Версия внутреннего формата секции</param>
        public AOutExt(byte address, uint version)
        {
            Version = version;
            // FromByteArray appends to this list without clearing it, so parsing expects a freshly
            // constructed instance.
            AOutputs = new List<AOutput>();
        }

        /// <summary>
        /// Метод десериализации AOutExt из массива байт
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < 0 || (long)offset + size > bytes.Length)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            if (size < MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }
            Count = BitConverter.ToUInt16(bytes, offset);
            // Rejects a count whose records would not fit in size before any record is read. The
            // long arithmetic keeps the product from wrapping.
            if ((long)MinSectionSize + (long)Count * SetAOutputSize > size)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }
            offset += MinSectionSize;
            for (int i = 0; i < Count; i++)
            {
                var aOutput = AOutput.FromByteArray(bytes, offset);
                AOutputs.Add(aOutput);
                offset += SetAOutputSize;
            }

            // Bytes left after the records, minus the final terminator. Example: names "A" and "B"
            // are written as A\0B\0, so size is 2 + 48 + 4 = 54 and this gives 3. Those bytes
            // decode to "A\0B", which splits into two names.
            int tagBytesSize = size - MinSectionSize - (AOutputs.Count * SetAOutputSize) - 0x01;
            if (tagBytesSize > 0)
            {
                string[] tags = Encoding.UTF8.GetString(bytes, offset, tagBytesSize).Split('\0');
                // Names are applied only when the split yields exactly Count pieces; otherwise
                // every output keeps its default empty name. A name containing a zero byte adds a
                // piece, and then every name is dropped.
                if (tags != null && Count == tags.Length)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        AOutputs[i].Name = tags[i];
                    }
                }
            }

            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <returns>Массив байт структуры</returns>
        public byte[] ToByteArray(uint version)
        {
            var allTags = string.Join("\0", AOutputs.Select(sp => sp.Name));
            // The extra terminator makes even an empty list emit one byte. With no outputs the
            // section is 3 bytes, and the reader computes a tag size of 0.
            allTags += '\0';
            byte[] tagsBytes = Encoding.UTF8.GetBytes(allTags);
            byte[] data = new byte[MinSectionSize + (AOutputs.Count * SetAOutputSize) + tagsBytes.Length];
            // The count is taken from the list, not from the Count property.
            Array.Copy(BitConverter.GetBytes((ushort)AOutputs.Count), 0, data, 0, 2);
            int offset = MinSectionSize;
            foreach (var aOut in AOutputs)
            {
                byte[] buff = aOut.ToByteArray();
                Array.Copy(buff, 0, data, offset, buff.Length);
                offset += buff.Length;
            }

            Array.Copy(tagsBytes, 0, data, offset, tagsBytes.Length);
            return data;
        }

        public static AOutExt GetDefaultConfig(byte address, uint version = 1)
        {
            AOutExt section = new AOutExt(address, version);
            for (ushort i = 1; i <= 0x0003; i++)
            {
                section.AOutputs.Add(new AOutput() { Id = i, Name = string.Format("Аналоговый выход - {0}", i) });
            }
            // The empty name still writes its terminator, so the number of names read back stays
            // equal to the number of outputs.
            section.AOutputs.Add(new AOutput() { Id = 0x0005, Name = "", IsUsed = 1 });
            section.AOutputs.Add(new AOutput() { Id = 0x000F, Name = "qwer", IsUsed = 1 });
            section.Count = (ushort)section.AOutputs.Count;
            return section;
        }
    }
}
