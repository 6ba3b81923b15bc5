/*
 * Reads and writes a section of TInput records. Its layout is a 2-byte count, that many fixed
 * 7-byte records, then NUL-separated UTF-8 names. TInpExt.FromByteArray checks the sizes, decodes
 * records with TInput.FromByteArray and attaches names only when their number equals the count.
 * ToByteArray writes the same layout from the TInputs list. GetDefaultConfig builds five sample
 * inputs.
 */
using Configuration.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Fixed 7-byte record: Number at 0-1, Id at 2-5 and IsUsed at 6. Name lives in the section's
    /// name block.
    /// </summary>
    public class TInput
    {
        public ushort Number { get; set; }
        public uint Id { get; set; }
        public string Name { get; set; } = "";
        public byte IsUsed { get; set; }

        /// <summary>
        /// Performs no bounds checks here, so the caller must ensure 7 bytes from offset, or
        /// BitConverter throws.
        /// </summary>
        public static TInput FromByteArray(byte[] bytes, int offset)
        {
            var tInput = new TInput
            {
                Number = BitConverter.ToUInt16(bytes, 0 + offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
            };
            return tInput;
        }

        public byte[] ToByteArray()
        {
            // Mirrors FromByteArray's offsets, so a record round-trips.
            byte[] spBytes = new byte[7];

            Array.Copy(BitConverter.GetBytes(Number), 0, spBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, spBytes, 2, 4);
            spBytes[6] = IsUsed;
            return spBytes;
        }
    }
    public class TInpExt : IBodySection
    {
        public uint Version { get; set; } = 0x01;
        public ushort Count { get; set; } // Количество ТУ.
        public List<TInput> TInputs { get; set; } // Массив конфигураций ТУ.

        /// <summary>
        /// Header and record sizes. The version 1 branch sets the same values, so they hold for
        /// every version.
        /// </summary>
        int MinSectionSize = 2;
        int SetTInputSize = 7;

        public TInpExt(byte address, uint version)
        {
            Version = version;
            if (Version == 0x01)
            {
                MinSectionSize = 2;
                SetTInputSize = 7;
            }
            TInputs = new List<TInput>();
        }
        // Преобразование байт в класс секции "ТУ" из конфигурационного файла.
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < 0 || offset > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            // The sizeof(ushort) test makes sure both count bytes lie inside bytes before ToUInt16
            // reads them.
            if (size < MinSectionSize || size > bytes.Length - offset || bytes.Length - offset < sizeof(ushort))
                return CfgResultCode.INVALID_SECTION_SIZE;
            ushort count = BitConverter.ToUInt16(bytes, offset);
            // Example: 5 inputs need 35 record bytes, so size must be at least 37.
            if ((long)count * SetTInputSize > size - MinSectionSize)
                return CfgResultCode.INVALID_SECTION_SIZE;
            Count = count;
            offset += MinSectionSize;  // Сдвигаем отступ на размер заголовка секции.
            // Records are appended to TInputs after anything already in the list.
            for (int i = 0; i < Count; i++)
            {
                TInput sp = TInput.FromByteArray(bytes, offset);
                TInputs.Add(sp);
                offset += SetTInputSize;  // Сдвигаем отступ на размер секции.
            }
            // Example: the default inputs are named "ТУ 1", "ТУ 2", "ТУ 3", "" and "qwer". Only
            // the final NUL is excluded, so splitting yields exactly five entries.
            int nameSize = size - MinSectionSize - TInputs.Count * SetTInputSize - 1; // отнимаем нуль терминатор.
            if (nameSize > 0)
            {
                string[] names = Encoding.UTF8.GetString(bytes, offset, nameSize).Split('\0');
                // Any mismatch between the number of names and Count leaves every Name unchanged.
                if (names != null && this.Count == names.Length)
                {
                    for (int i = 0; i < Count; ++i)
                    {
                        TInputs[i].Name = names[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        // Преобразование класса секции "ТУ" из конфигурационного файла в байты.
        public byte[] ToByteArray(uint version)
        {
            #region Названия
            // Every name gets a trailing NUL. With an empty list the block is one byte, and
            // FromByteArray computes nameSize as -1 and skips the names.
            string allNames = string.Join("\0", from sp in this.TInputs select sp.Name) + "\0";
            byte[] names = Encoding.UTF8.GetBytes(allNames);
            #endregion
            #region Настройки
            // Length is the 2-byte count, plus 7 bytes per input, plus the name block, which
            // matches FromByteArray's size checks.
            byte[] spBytes = new byte[MinSectionSize + TInputs.Count * SetTInputSize + names.Length];
            // The header is written from TInputs.Count, so it matches the records.
            Array.Copy(BitConverter.GetBytes((ushort)TInputs.Count), 0, spBytes, 0, 2);
            int offset = MinSectionSize;

            foreach (TInput tInput in TInputs)
            {
                var tInputBytes = tInput.ToByteArray();
                Array.Copy(tInputBytes, 0, spBytes, offset, tInputBytes.Length);
                offset += tInputBytes.Length;

            }
            #endregion
            Array.Copy(names, 0, spBytes, offset, names.Length);
            return spBytes;
        }


        /// <summary>
        /// Builds five sample inputs with Ids 1, 2, 3, 5 and 15. Only the last two are marked used,
        /// Number stays 0, and Count is set to match the list.
        /// </summary>
        public static TInpExt GetDefaultConfig(byte address, uint version = 0x01)
        {
            TInpExt spCollection = new TInpExt(address, version);


            for (ushort i = 1; i <= 3; ++i)
                spCollection.TInputs.Add(new TInput { Id = i, Name = $"ТУ {i}" });
            spCollection.TInputs.Add(new TInput { Id = 5, Name = "", IsUsed = 1});
            spCollection.TInputs.Add(new TInput { Id = 15, Name = "qwer", IsUsed = 1 });

            spCollection.Count = (ushort)spCollection.TInputs.Count;
            return spCollection;
        }
    }

}
