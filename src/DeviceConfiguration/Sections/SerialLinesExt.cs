/*
 * Reads and writes a section made of a one-byte line count, that many fixed 28-byte line records,
 * and a block of NUL-separated UTF-8 line names. FromByteArray checks the sizes, decodes each
 * record through SerialLineExtConfig.FromByteArray, then attaches names only when their number
 * matches the count. ToByteArray lays out the same three parts, so its output can be read back by
 * FromByteArray. GetDefaultConfig builds a three-line instance.
 */
using Configuration.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    // Секция «Резервные последовательные интерфейсы»
    // Описание на странице 92 РЭ.
    public class SerialLinesExt : IBodySection
    {
        public uint Version { get; set; } = 0x01;
        public ushort Count { get; set; } // Количество линий.
        public List<SerialLineExtConfig> SerialLineConfigs { get; set; } // Массив конфигураций линий связи.

        /// <summary>
        /// Byte length of the header (the count byte) and of each line record. The version 1 branch
        /// in the constructor sets these same values, so they hold for every version.
        /// </summary>
        int MinSectionSize = 1;
        int SetPointSize = 28;

        public SerialLinesExt(byte addres, uint version)
        {
            Version = version;
            if (Version == 0x01)
            {
                MinSectionSize = 1;
                SetPointSize = 28;
            }
            SerialLineConfigs = new List<SerialLineExtConfig>();
        }
        // Преобразование байт в класс секции "Резервные последовательные интерфейсы" из конфигурационного файла.
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Rejects a null buffer or a negative offset or size. An offset equal to bytes.Length
            // passes here and is then rejected by the size check below, because size must be at
            // least 1.
            if (bytes == null || offset < 0 || size < 0 || offset > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            if (size < MinSectionSize || size > bytes.Length - offset)
                return CfgResultCode.INVALID_SECTION_SIZE;
            ushort count = bytes[offset];
            // Requires all records to fit after the header byte. For example, 3 lines need 3 * 28
            // = 84 bytes, so size must be at least 85.
            if ((long)count * SetPointSize > size - MinSectionSize)
                return CfgResultCode.INVALID_SECTION_SIZE;
            Count = count;
            offset += MinSectionSize;  // Сдвигаем отступ на размер секции линий.
            for (int i = 0; i < Count; i++)
            {
                // Records are appended to SerialLineConfigs after anything it already holds.
                SerialLineExtConfig sp = SerialLineExtConfig.FromByteArray(bytes, offset);
                SerialLineConfigs.Add(sp);
                offset += SetPointSize;  // Сдвигаем отступ на размер секции.
            }
            // Example: two lines named "A" and "B" give size 1 + 56 + 4 = 61. Then nameSize = 61 -
            // 1 - 56 - 1 = 3, and the text "A\0B" is decoded.
            int nameSize = size - MinSectionSize - SerialLineConfigs.Count * SetPointSize - 1; // отнимаем нуль терминатор.
            if (nameSize > 0)
            {
                string[] names = Encoding.UTF8.GetString(bytes, offset, nameSize).Split('\0');
                // Names are assigned only when the block splits into exactly Count entries.
                // Otherwise every Name keeps its current value.
                if (names != null && this.Count == names.Length)
                {
                    for (int i = 0; i < Count; ++i)
                    {
                        SerialLineConfigs[i].Name = names[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        // Преобразование класса секции "Резервные последовательные интерфейсы" из конфигурационного файла в байты.
        public byte[] ToByteArray(uint version)
        {
            #region Названия
            // Every name, including the last, is followed by a NUL. With no lines the block is a
            // single NUL byte, which FromByteArray skips because nameSize becomes -1.
            string allNames = string.Join("\0", from sp in this.SerialLineConfigs select sp.Name) + "\0";
            byte[] names = Encoding.UTF8.GetBytes(allNames);
            #endregion
            #region Настройки
            // The size mirrors what FromByteArray expects: the count byte, then Count * 28 record
            // bytes, then the name block.
            byte[] spBytes = new byte[MinSectionSize + SerialLineConfigs.Count * SetPointSize + names.Length];
            // The header is written from SerialLineConfigs.Count, so it matches the records.
            spBytes[0] = (byte)SerialLineConfigs.Count;
            int offset = MinSectionSize;

            foreach (SerialLineExtConfig lineConfig in SerialLineConfigs)
            {
                // Exactly SetPointSize bytes of each record are copied, so every record fills a
                // fixed 28-byte slot.
                Array.Copy(lineConfig.ToByteArray(), 0, spBytes, offset, SetPointSize);
                offset += SetPointSize;
            }
            #endregion
            Array.Copy(names, 0, spBytes, offset, names.Length);
            return spBytes;
        }


        /// <summary>
        /// Builds an instance with three default line configurations and sets Count to match them.
        /// </summary>
        public static SerialLinesExt GetDefaultConfig(byte address, uint version = 0x01)
        {
            SerialLinesExt spCollection = new SerialLinesExt(address, version);


            for (ushort i = 1; i <= 3; ++i)
                spCollection.SerialLineConfigs.Add(new SerialLineExtConfig());
            spCollection.Count = (ushort)spCollection.SerialLineConfigs.Count;
            return spCollection;
        }
    }
}
