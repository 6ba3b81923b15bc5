/*
 * Converts the extended device-information section body to and from a fixed 1215-byte block. Bytes
 * 0–14 hold the device code, a 4-byte version, the power code, and the counts of DI, DO, AI, AO
 * and RS-485 lines. They also hold an Ethernet flag, a 2-byte firmware version and the
 * extension-module address. Six 200-byte UTF-8 text fields follow, starting at 15, 215, 415, 615,
 * 815 and 1015, each padded with zero bytes on writing and trimmed on reading.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;

namespace DeviceConfiguration.Sections
{
    public class DevInfoExt : IBodySection
    {
        /// <summary>
        /// 15 bytes of fixed fields plus 6 × 200 bytes of text.
        /// </summary>
        private int SectionSize = 1215;

        public uint Version { get; set; } = 1;
        public byte DeviceCode { get; set; } = 0x01;
        public byte PowerCode { get; set; }
        public string[] VoltageList { get; } = { "220", "110", "24" };
        /// <summary>
        /// These counts and the other initial values form the default configuration, because
        /// GetDefaultConfig only constructs the object.
        /// </summary>
        public byte CountDI { get; set; } = 0x0A;
        public byte CountDO { get; set; } = 0x09;
        public byte CountAI { get; set; } = 0x06;
        public byte CountAO { get; set; } = 0x04;
        public byte CntRs485 { get; set; } = 0x05;
        public byte FlagEth { get; set; }
        public string[] CountRS485List { get; } = { "1RS", "2RS", "3RS", "4RS", "5RS", "6RS" };

        public byte[] BfpoVersion { get; set; } = new byte[2] { 0x01, 0x00 };
        public byte ExtModuleAddress { get; set; }

        public string DevName { get; set; } = "USPD";
        public string Organization { get; set; } = "Название организации, к которой относится устройство";
        public string Object { get; set; } = "Название объекта, на котором эксплуатируется устройство";
        public string AccessionName { get; set; } = "Название присоединения";
        public string Notes { get; set; } = "Примечания";
        public string Manufacturer { get; set; } = "Vendor";


        public DevInfoExt(byte address, uint version)
        {
            Version = version;
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            DeviceCode = bytes[offset];
            // The version stored in the body replaces the one given to the constructor, and
            // ToByteArray writes that value back.
            Version = BitConverter.ToUInt32(bytes, 1 + offset);
            PowerCode = bytes[5 + offset];
            CountDI = bytes[6 + offset];
            CountDO = bytes[7 + offset];
            CountAI = bytes[8 + offset];
            CountAO = bytes[9 + offset];
            CntRs485 = bytes[10 + offset];
            FlagEth = bytes[11 + offset];
            BfpoVersion = new byte[2] { bytes[12 + offset], bytes[13 + offset] };
            // The last fixed field is at byte 14, which is why the text fields start at 15 rather
            // than at 12 as in DevInfo.
            ExtModuleAddress = bytes[14 + offset];

            // Each field is decoded over its whole 200-byte slot, and the zero padding is then
            // trimmed from both ends.
            DevName = Encoding.UTF8.GetString(bytes, 15 + offset, 200).Trim('\0');
            Organization = Encoding.UTF8.GetString(bytes, 215 + offset, 200).Trim('\0');
            Object = Encoding.UTF8.GetString(bytes, 415 + offset, 200).Trim('\0');
            AccessionName = Encoding.UTF8.GetString(bytes, 615 + offset, 200).Trim('\0');
            Notes = Encoding.UTF8.GetString(bytes, 815 + offset, 200).Trim('\0');
            Manufacturer = Encoding.UTF8.GetString(bytes, 1015 + offset, 200).Trim('\0');

            return CfgResultCode.SUCCESS;
        }
        public static DevInfoExt GetDefaultConfig(byte address, uint version = 1)
        {
            DevInfoExt result = new DevInfoExt(address, version);

            return result;
        }
        public byte[] ToByteArray(uint version)
        {
            // A fresh array is zero-filled, so every text slot ends in zero bytes after the copied
            // string.
            var result = new byte[SectionSize];
            result[0] = DeviceCode;
            Array.Copy(BitConverter.GetBytes(Version), 0, result, 1, 4);
            result[5] = PowerCode;
            result[6] = CountDI;
            result[7] = CountDO;
            result[8] = CountAI;
            result[9] = CountAO;
            result[10] = CntRs485;
            result[11] = FlagEth;
            result[12] = BfpoVersion[0];
            result[13] = BfpoVersion[1];
            result[14] = ExtModuleAddress;

            var b = Encoding.UTF8.GetBytes(DevName);
            // The copy is capped at 199 bytes, keeping at least one zero byte in each 200-byte
            // slot. Longer text is cut at that byte count.
            Array.Copy(b, 0, result, 15, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Organization);
            Array.Copy(b, 0, result, 215, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Object);
            Array.Copy(b, 0, result, 415, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(AccessionName);
            Array.Copy(b, 0, result, 615, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Notes);
            Array.Copy(b, 0, result, 815, Math.Min(b.Length, 199));
            b = Encoding.UTF8.GetBytes(Manufacturer);
            Array.Copy(b, 0, result, 1015, Math.Min(b.Length, 199));

            return result;
        }
    }
}
