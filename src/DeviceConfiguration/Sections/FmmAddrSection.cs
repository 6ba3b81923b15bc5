/*
 * Reads and writes a section with a 30-byte fixed part followed by Count six-byte FmmAddr records.
 * The fixed part holds Version, IsEnabled, BaseAddr, ByteOrder and Count as 16-bit values at
 * offsets 0 to 8, then five single-precision coefficients at 10, 14, 18, 22 and 26. The
 * constructor sets the layout sizes for the requested version. FromByteArray fills the fields and
 * appends records, and ToByteArray rebuilds the same layout from the current values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class FmmAddrSection : IBodySection
    {
        private const int COEFF_COUNT = 5;

        /// <summary>
        /// Признак разрешения использования ФММ
        /// </summary>
        public ushort IsEnabled { get; set; }

        /// <summary>
        /// Базовый адрес для расчета номера требуемого напряжения или тока
        /// </summary>
        public ushort BaseAddr { get; set; }

        /// <summary>
        /// Порядок байтов (0-BE, 1-LE, 2-BE(Swap))
        /// </summary>
        public ushort ByteOrder { get; set; }

        /// <summary>
        /// Общее число Адресов в структуре
        /// </summary>
        public ushort Count { get; set; }

        /// <summary>
        /// Список адресов тока/напряжения
        /// </summary>
        public List<FmmAddr> FmmAddrs { get; set; }

        /// <summary>
        /// Коэффициенты для тока и напряжения
        /// </summary>
        public float[] CoeffList = new float[] { 1000f, 100f, 100f, 100f, 100f };

        /// <summary>
        /// Версия внутреннего формата секции
        /// </summary>
        public UInt16 Version { get; set; } = 1;

        /// <summary>
        /// Overwritten by the constructor, which sets 0x1E (30) for version 1: ten bytes of 16-bit
        /// fields plus five 4-byte coefficients.
        /// </summary>
        private int MinSectionSize = 0x02;
        private int SetFmmAddrSize = FmmAddr.STRUCT_SIZE;

        public FmmAddrSection(uint version = 1)
        {
            Version = (ushort)version;
            switch (Version)
            {
                case 1:
                    MinSectionSize = 0x1E;
                    SetFmmAddrSize = FmmAddr.STRUCT_SIZE;
                    break;
                default:
                    // Only version 1 has a known layout, and any other value throws here.
                    throw new Exception("Not implemented");
            }

            FmmAddrs = new List<FmmAddr>();
        }

        /// <summary>
        /// Получение структуры FmmAddrSection из сырого массива байт
        /// </summary>
        /// <param name="version">Версия структуры</param>
        /// <param name="bytes">исходный массив байт</param>
        /// <param name="offset">Оффсет начала структуры</param>
        /// <param name="size">Длина структуры</param>
        /// <returns>Результат операции</returns>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < 0 || (long)offset + size > bytes.Length)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            // Guarantees the whole 30-byte fixed part is present before the fields and
            // coefficients below are read.
            if (size < MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }
            // The Version property is replaced by the value stored in the data.
            Version = BitConverter.ToUInt16(bytes, offset + 0);
            IsEnabled = BitConverter.ToUInt16(bytes, offset + 2);
            BaseAddr = BitConverter.ToUInt16(bytes, offset + 4);
            ByteOrder = BitConverter.ToUInt16(bytes, offset + 6);
            Count = BitConverter.ToUInt16(bytes, offset + 8);
            // Coefficients are read into the existing array in place, and its length (five) sets
            // how many are read.
            for (int i = 0; i < CoeffList.Length; i++)
            {
                CoeffList[i] = BitConverter.ToSingle(bytes, offset + 10 + (i * 4));
            }

            // This check runs after the fixed part is read, so on this failure the scalar fields
            // and coefficients have already been overwritten.
            if ((long)MinSectionSize + (long)Count * SetFmmAddrSize > size)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            offset += MinSectionSize;
            // Records are appended to FmmAddrs without clearing it, so parsing expects a fresh
            // instance.
            for (int i = 0; i < Count; i++)
            {
                var fmmAddr = FmmAddr.FromByteArray(bytes, offset);
                FmmAddrs.Add(fmmAddr);
                offset += SetFmmAddrSize;
            }

            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <param name="version">Версия структуры</param>
        /// <returns>массив байт структуры FmmAddrSection</returns>
        public byte[] ToByteArray(uint version)
        {
            // Example: two addresses give 30 + 2 × 6 = 42 bytes.
            byte[] data = new byte[MinSectionSize + FmmAddrs.Count * SetFmmAddrSize];
            Array.Copy(BitConverter.GetBytes(Version), 0, data, 0, 2);
            Array.Copy(BitConverter.GetBytes(IsEnabled), 0, data, 2, 2);
            Array.Copy(BitConverter.GetBytes(BaseAddr), 0, data, 4, 2);
            Array.Copy(BitConverter.GetBytes(ByteOrder), 0, data, 6, 2);
            // The written count comes from the list, not the Count property.
            Array.Copy(BitConverter.GetBytes((ushort)FmmAddrs.Count), 0, data, 8, 2);
            for (int i = 0; i < CoeffList.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(CoeffList[i]), 0, data, 10 + (4 * i), 4);
            }

            int offset = MinSectionSize;
            foreach (var fmmAddr in FmmAddrs)
            {
                byte[] buff = fmmAddr.ToByteArray();
                Array.Copy(buff, 0, data, offset, buff.Length);
                offset += buff.Length;
            }

            return data;
        }

        /// <summary>
        /// Builds a version-1 section with no addresses, zero flags and the default coefficients
        /// 1000, 100, 100, 100 and 100.
        /// </summary>
        public static FmmAddrSection GetDefaultConfig(uint version = 1)
        {
            FmmAddrSection section = new FmmAddrSection(1);
            return section;
        }
    }
}
