/*
 * Reads and writes a section that holds one stored file. The layout is a 4-byte data length, a
 * 2-byte offset from the section start to the data, a null-terminated UTF-8 file name, then the
 * data bytes. ToByteArray recomputes FileOffset from the name, so it need not be set before
 * writing.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System;
using System.Linq;
using System.Text;

namespace Configuration.Sections
{
    public class Iec61850Cfg : IBodySection
    {
        /// <summary> Размер сжатого файла </summary>
        public UInt32 FileLength { get { return (UInt32)FileData.Length; } }

        /// <summary> Смещение до следующего поля после поля FileOffset </summary>
        public UInt16 FileOffset { get; set; }

        /// <summary> Оригинальное имя файла </summary>
        public string OriginalFileName { get; set; }

        /// <summary> Сжатые данные файла </summary>
        public byte[] FileData { get; set; }

        public CfgResultCode FromByteArray(UInt32 version, byte[] bytes, int offset,
            int size)
        {
            // Анализируем данные раздела
            UInt32 fileLength = BitConverter.ToUInt32(bytes, offset);
            FileOffset = BitConverter.ToUInt16(bytes, offset + 4);
            // The offset must at least cover the 6-byte header, and header plus data must lie
            // inside the buffer. The sum is taken as long so that a large length cannot wrap
            // around.
            if (FileOffset < 6 || (long)offset + FileOffset + fileLength > bytes.Length)
                throw new ArgumentOutOfRangeException(nameof(bytes));
            OriginalFileName = Encoding.UTF8.GetString(bytes, 6 + offset,
                FileOffset - 6).Trim('\0');

            // Заполняем данные объекта
            FileData = new byte[fileLength];
            Array.Copy(bytes, offset + FileOffset, FileData, 0, fileLength);

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(UInt32 version)
        {
            // Формируем раздел конфигурации
            byte[] Result = new byte[6];

            Array.Copy(BitConverter.GetBytes(FileLength), 0, Result, 0, 4);
            byte[] UTF8Name = Encoding.UTF8.GetBytes(OriginalFileName + '\0');
            // Example: the name "cfg.cid" is 7 bytes plus its terminator, so FileOffset is 6 + 8 =
            // 14.
            FileOffset = (UInt16)(6 + UTF8Name.Length);
            Array.Copy(BitConverter.GetBytes(FileOffset), 0, Result, 4, 2);

            Result = Result.Concat(UTF8Name).ToArray();
            Result = Result.Concat(FileData).ToArray();

            return Result;
        }
    }
}
