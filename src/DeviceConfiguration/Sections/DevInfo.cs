/*
 * Converts the device-information section body to and from a fixed 1212-byte block. Bytes 0–11
 * hold the device code, a 4-byte version, four hardware-option bytes, a GSM byte and a 2-byte
 * firmware version. Six text fields of 200 bytes each follow, starting at 12, 212, 412, 612, 812
 * and 1012. Text is UTF-8 padded with zero bytes, and the padding is trimmed again on reading.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;

namespace DeviceConfiguration.Sections
{
    public class DevInfo: IBodySection
    {
        /// <summary>
        /// 12 bytes of fixed fields plus six 200-byte text fields.
        /// </summary>
        private int SectionSize = 1212;

        public uint Version { get; set; } = 1;
        /// <summary>
        /// The initial values here act as the default configuration, since GetDefaultConfig only
        /// calls the constructor.
        /// </summary>
        public byte DeviceCode { get; set; } = 0x01;
        public byte PowerCode { get; set; }
        public string[] VoltageList { get; } = { "220", "110", "24" };
        public byte ExtModule { get; set; }
        public string[] ExtModuleList { get; } = { "Отсутствует", "Присутствует" };
        public byte GsmModule { get; set; }


        public byte EthType { get; set; } = 0x02;
        public string[] EthTypeList { get; } = { "1xTX", "1xFX", "2xTX", "2xFX" };

        public byte CntRs485 { get; set; } = 0x05;
        public string[] CountRS485List { get; } = { "1RS", "2RS", "3RS", "4RS", "5RS", "6RS" };

        public byte[] BfpoVersion { get; set; } = new byte[2] { 0x01, 0x00 };

        public string DevName { get; set; } = "USPD";
        public string Organization { get; set; } = "Название организации, к которой относится устройство";
        public string Object { get; set; } = "Название объекта, на котором эксплуатируется устройство";
        public string AccessionName { get; set; } = "Название присоединения";
        public string Notes { get; set; } = "Примечания";
        public string Manufacturer { get; set; } = "Vendor";


        public DevInfo(uint version)
        {
            Version = version;
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            DeviceCode = bytes[offset];
            // Version is taken from the body bytes and replaces the value set by the constructor.
            Version = BitConverter.ToUInt32(bytes, 1 + offset);
            PowerCode = bytes[5 + offset];
            ExtModule = bytes[6 + offset];
            EthType = bytes[7 + offset];
            CntRs485 = bytes[8 + offset];
            GsmModule = bytes[9 + offset];
            BfpoVersion = new byte[2] { bytes[10 + offset], bytes[11 + offset] };

            // Each text field is decoded over its full 200 bytes, and zero bytes at either end are
            // trimmed, so shorter strings come back without padding.
            DevName = Encoding.UTF8.GetString(bytes, 12 + offset, 200).Trim('\0');
            Organization = Encoding.UTF8.GetString(bytes, 212 + offset, 200).Trim('\0');
            Object = Encoding.UTF8.GetString(bytes, 412 + offset, 200).Trim('\0');
            AccessionName = Encoding.UTF8.GetString(bytes, 612 + offset, 200).Trim('\0');
            Notes = Encoding.UTF8.GetString(bytes, 812 + offset, 200).Trim('\0');
            Manufacturer = Encoding.UTF8.GetString(bytes, 1012 + offset, 200).Trim('\0');

            return CfgResultCode.SUCCESS;
        }
        public static DevInfo GetDefaultConfig(uint version = 1)
        {
            DevInfo result = new DevInfo(version);
            return result;
        }
        public byte[] ToByteArray(uint version)
        {
            // The new array starts zero-filled, which supplies the padding after each string.
            var result = new byte[SectionSize];
            result[0] = DeviceCode;
            Array.Copy(BitConverter.GetBytes(Version), 0, result, 1, 4);
            result[5] = PowerCode;
            result[6] = ExtModule;
            result[7] = EthType;
            result[8] = CntRs485;
            result[9] = GsmModule;
            result[10] = BfpoVersion[0];
            result[11] = BfpoVersion[1];

            var b = Encoding.UTF8.GetBytes(DevName);
            // At most 199 bytes are copied, so each field keeps at least one zero byte. A longer
            // UTF-8 string is cut at byte 199.
            Array.Copy(b, 0, result, 12, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Organization);
            Array.Copy(b, 0, result, 212, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Object);
            Array.Copy(b, 0, result, 412, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(AccessionName);
            Array.Copy(b, 0, result, 612, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Notes);
            Array.Copy(b, 0, result, 812, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Manufacturer);
            Array.Copy(b, 0, result, 1012, Math.Min(b.Length, 199));

            return result;
        }
    }
}
