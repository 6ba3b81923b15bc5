/*
 * Stores a whole file inside a section as a 4-byte data length, a 2-byte offset to the data, the
 * file's name as zero-terminated UTF-8, and then the file bytes. The offset is derived from the
 * name, so writing needs only OriginalFileName and FileData, while reading checks the stored
 * offset and length against the section and the array before copying. GetDefaultConfig fills
 * FileData from a file in a Resources folder under the working directory.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Configuration.Sections
{
    public class Iec61850Cid : DeviceConfiguration.Sections.IBodySection
    {
        public uint FileLength { get => (uint)FileData.Length; }
        //СID-файл.УникальноеИменаФайлаКонфигурацииПодстанции.
        //СID-файл.
        public string OriginalFileName { get; set; } = "Hibiscus01.icd";
        public ushort FileOffset 
        {
            get
            {
                byte[] nameBytesArray = Encoding.UTF8.GetBytes(OriginalFileName + "\0");
                // 6 header bytes plus the name and its zero byte; e.g. the default 14-character
                // name gives 6 + 15 = 21.
                return (ushort)(6 + nameBytesArray.Length);
            }
        }

        public byte[] FileData { get; set; }

        public uint Version { get; set; } = 1;

        public Iec61850Cid(uint version)
        {
            Version = version;
        }

        public Iec61850Cid(uint address, uint version)
        {
            Version = version;
        }

        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            uint fileLength = BitConverter.ToUInt32(bytes, offset);
            ushort fileOffset = BitConverter.ToUInt16(bytes, offset + 4);
            // An offset below 6 would overlap the header, and the long casts keep the sums from
            // overflowing.
            if (fileOffset < 6 || fileLength > size - (long)fileOffset || offset + (long)fileOffset + fileLength > bytes.Length)
            {
                return DeviceConfiguration.CfgResultCode.UNSUPPORTED_SECTION_STRUCTURE;
            }
            // The name spans from byte 6 up to the offset, and trimming zeros drops its
            // terminator.
            OriginalFileName = Encoding.UTF8.GetString(bytes, 6 + offset, fileOffset - 6).Trim('\0');
            FileData = new byte[fileLength];
            Array.Copy(bytes, offset + fileOffset, FileData, 0, fileLength);
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] byteArray = new byte[6];
            Array.Copy(BitConverter.GetBytes(FileLength), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(FileOffset), 0, byteArray, 4, 2);
            byte[] originalFileNameBytes = Encoding.UTF8.GetBytes(OriginalFileName + "\0");
            byteArray = byteArray.Concat(originalFileNameBytes).ToArray();
            byteArray = byteArray.Concat(FileData).ToArray();
            return byteArray;
        }
        public static Iec61850Cid GetDefaultConfig()
        {
            try
            {
                Iec61850Cid result = new Iec61850Cid(1);
                string directoryPath = Directory.GetCurrentDirectory();
                // The path is built with backslash separators and starts from the current working
                // directory, which can differ from the executable's folder.
                string filePath = directoryPath + "\\Resources\\" + result.OriginalFileName;
                result.FileData = File.ReadAllBytes(filePath);
                return result;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, yields null, so callers must check the
                // result.
                return null;
            }
        }
    }
}
