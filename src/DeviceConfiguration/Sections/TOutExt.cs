/*
 * Reads and writes a section that lists transit outputs: a 2-byte count followed by that many
 * 6-byte TOutput records, with no trailing name block. FromByteArray checks that the declared
 * count fits within size before reading any record. ToByteArray rebuilds the layout from the
 * TOutputs list.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class TOutExt : IBodySection
    {
        /// <summary>
        /// Версия внутреннего формата секции
        /// </summary>
        public uint Version { get; set; } = 1;

        /// <summary>
        /// Число задействованных транзитных выходов
        /// </summary>
        public UInt16 Count { get; set; }

        /// <summary>
        /// Список транзитных выходов устройства
        /// </summary>
        public List<TOutput> TOutputs { get; set; }

        private int MinSectionSize = 0x02;
        private int SetTOutputSize = TOutput.STRUCT_SIZE;

        /// <summary>
        /// Конструктор класса TOutExt
        /// </summary>
        /// <param name="address">Порядковый адрес</param>
        /// <param name="version">Версия внутреннего формата секции</param>
        public TOutExt(byte address, uint version)
        {
            Version = version;
            TOutputs = new List<TOutput>();
        }

        /// <summary>
        /// Метод десериализации TOutExt из массива байт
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
            // Example: Count = 3 needs 2 + 3 × 6 = 20 bytes, and a smaller size is rejected before
            // any record is read.
            if ((long)MinSectionSize + (long)Count * SetTOutputSize > size)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }
            offset += MinSectionSize;
            // Records are appended to TOutputs without clearing it, so parsing expects a fresh
            // instance. Bytes after the last record are ignored.
            for (int i = 0; i < Count; i++)
            {
                var tOutput = TOutput.FromByteArray(bytes, offset);
                TOutputs.Add(tOutput);
                offset += SetTOutputSize;
            }

            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <returns>Массив байт структуры</returns>
        public byte[] ToByteArray(uint version)
        {
            byte[] data = new byte[MinSectionSize + TOutputs.Count * SetTOutputSize];
            // The written count comes from the list, not the Count property.
            Array.Copy(BitConverter.GetBytes((ushort)TOutputs.Count), 0, data, 0, 2);
            int offset = MinSectionSize;
            foreach (var tOut in TOutputs)
            {
                byte[] buff = tOut.ToByteArray();
                Array.Copy(buff, 0, data, offset, buff.Length);
                offset += buff.Length;
            }

            return data;
        }

        public static TOutExt GetDefaultConfig(byte address, uint version = 1)
        {
            // The default section has no outputs and serializes to two zero bytes.
            TOutExt section = new TOutExt(address, version);
            return section;
        }
    }
}
