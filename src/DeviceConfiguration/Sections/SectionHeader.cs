/*
 * Reads and writes the fixed header that starts each section. It holds a 4-byte "CSec" signature,
 * a 32-bit section version at 4, a 32-bit SectionLength at 8, a 16-byte zero-padded name at 12 and
 * a compression byte at 28, 29 bytes in all for format version 1. The format version passed in
 * selects the header size from a table, and unknown versions are rejected on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class SectionHeader
    {
        private const string SignatureSection = "CSec";
        private const int CrcSize = 0x04;

        /// <summary>
        /// Maps format version to header size; supporting a new version means adding its size here.
        /// </summary>
        private static readonly Dictionary<uint, int> HeaderSizeByVersion = new Dictionary<uint, int>
        {
            { 1, 29 },
        };

        /// <summary>
        /// Подпись начала секции
        /// </summary>
        public string Signature { get; private set; } = SignatureSection;

        /// <summary>
        /// Версия внутреннего формата секции
        /// </summary>
        public uint Version { get; set; } = 1;

        /// <summary>
        /// Длина всей структуры, вкл. длину заголовка и данных
        /// </summary>
        public uint SectionLength;

        /// <summary>
        /// Имя секции
        /// </summary>
        public string SectionName { get; set; }

        /// <summary>
        /// Признак сжатия кода алгоритма. Возможные значения:
        /// 0 - файл не сжат
        /// 1 - файл сжат алгоритмом gzip
        /// </summary>
        public byte Compress { get; set; }

        public static bool IsSupportedVersion(uint version)
        {
            return HeaderSizeByVersion.ContainsKey(version);
        }

        public static int Size(uint version)
        {
            if (HeaderSizeByVersion.TryGetValue(version, out int size))
            {
                return size;
            }
            return 0;
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            if (!IsSupportedVersion(version))
            {
                // версия не поддерживается
                return CfgResultCode.UNSUPPORTED_FILE_STRUCTURE;
            }

            int size = Size(version);
            // Requires the header plus CrcSize more bytes to be present from offset onward.
            if (bytes == null || bytes.Length < (size + CrcSize) + offset)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            Signature = Encoding.UTF8.GetString(bytes, offset, 4).Trim('\0');
            if (!Signature.Equals(SignatureSection))
            {
                return CfgResultCode.INVALID_SECTION_SIGNATURE;
            }

            Version = BitConverter.ToUInt32(bytes, 4 + offset);
            SectionLength = BitConverter.ToUInt32(bytes, 8 + offset);
            // A section must at least cover its header and the 4 extra bytes, so a SectionLength
            // below 33 is rejected for version 1.
            if (SectionLength < (size + CrcSize))
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }
            SectionName = Encoding.UTF8.GetString(bytes, 12 + offset, 16).Trim('\0');
            Compress = bytes[28 + offset];

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] data = new byte[Size(version)];
            byte[] buffer = Encoding.UTF8.GetBytes(Signature);
            Array.Copy(buffer, 0, data, 0, Math.Min(buffer.Length, 4));
            Array.Copy(BitConverter.GetBytes(Version), 0, data, 4, 4);
            // SectionLength is written as currently set, so the caller must fill it in before
            // serializing.
            Array.Copy(BitConverter.GetBytes(SectionLength), 0, data, 8, 4);
            buffer = Encoding.UTF8.GetBytes(SectionName);
            // Names longer than 16 UTF-8 bytes are cut at 16 bytes. Shorter names stay
            // zero-padded, and the Trim on read removes the padding.
            Array.Copy(buffer, 0, data, 12, Math.Min(buffer.Length, 16));
            data[28] = Compress;
            return data;
        }
    }
}
