/*
 * Wraps one configuration section: a SectionHeader, a body chosen by the header's section name,
 * and a CRC-32 over header and body stored in the section's last 4 bytes. FromByteArray parses the
 * header and checks the stored CRC. It then creates the body type from the header's name,
 * decompresses the body if the header asks for it, and hands the body bytes to that type.
 * GetByteArray reverses this: it serializes and optionally compresses the body, fixes the length
 * in the header, and then appends a freshly computed CRC. Property changes are raised on each
 * subscriber's own dispatcher when the subscriber is a WPF DispatcherObject.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Configuration.Sections;
using DeviseConfiguration.Utils;
using System.Windows.Threading;
namespace DeviceConfiguration.Sections
{
    public class BaseSection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each handler is called separately so that handlers owned by a DispatcherObject run
        /// synchronously on that object's thread, while other handlers run on the caller's thread.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null)
        {
            var handler = PropertyChanged;
            if (handler is null) return;

            var invocationList = handler.GetInvocationList();
            var args = new PropertyChangedEventArgs(PropertyName);

            foreach (var action in invocationList)
            {
                var dispatcherObject = action.Target as DispatcherObject;
                if (dispatcherObject != null)
                {
                    dispatcherObject.Dispatcher.Invoke(action, this, args);
                }
                else
                {
                    action.DynamicInvoke(this, args);
                }
            }
        }
        /// <summary>
        /// Returns false and raises no event when the new value equals the old one by Equals;
        /// otherwise it stores the value, notifies, and returns true.
        /// </summary>
        protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string PropertyName = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(PropertyName);
            return true;
        }
        public SectionHeader Header { get; set; } = new SectionHeader();
        public IBodySection Body { get; set; }
        public uint Crc32Hash;
        public BaseSection() { }
        public BaseSection(string name) { Header.SectionName = name; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            var result = Header.FromByteArray(version, bytes, offset);
            if (result != CfgResultCode.SUCCESS)
                return result;
            // The header's SectionLength covers the header, the body and the 4-byte CRC, so the
            // buffer must hold that many bytes from offset.
            if (bytes == null || bytes.Length < Header.SectionLength + offset)
                return CfgResultCode.INVALID_ARGUMENTS;
            // The CRC covers every section byte except its own last 4 bytes, so any change to the
            // header or body yields INVALID_CRC_OF_SECTION.
            Crc32Hash = BitConverter.ToUInt32(bytes, (int)(Header.SectionLength + offset - 4));
            if (Crc32Hash != ZlibCrc32.Crc32Result(bytes, offset, (int)Header.SectionLength - 4))
                return CfgResultCode.INVALID_CRC_OF_SECTION;

            // Unknown or empty section names stop parsing before any body bytes are read.
            Body = GetBodyByName(Header.SectionName);
            if (Body == null)
                return CfgResultCode.UNKNOWN_SECTION_NAME;

            offset += (int)SectionHeader.Size(version);
            // Body length is what remains after the header and the trailing CRC; this is the
            // compressed length when Compress is nonzero.
            int size = (int)(Header.SectionLength - SectionHeader.Size(version) - 4);
            if (Header.Compress == 0) // не жмем
                result = Body.FromByteArray(Header.Version, bytes, offset, size);
            else
            {
                // For a compressed version-1 FLDiagram, the raw body is parsed first and only its
                // DiagramData is decompressed. The header version is then raised to 2, so a later
                // GetByteArray writes the newer form.
                if (Header.SectionName == "FLDiagram" && Header.Version == 1)
                {
                    result = Body.FromByteArray(Header.Version, bytes, offset, size);
                    ((FLDiagram)Body).DiagramData = ArchiveHelper.UncompressData(((FLDiagram)Body).DiagramData, (ArchiveHelper.CompressionType)Header.Compress);
                    Header.Version = 2;
                    // If decompressing DiagramData yields null, the whole body is decompressed
                    // instead and parsed again, now as version 2.
                    if (((FLDiagram)Body).DiagramData == null)
                    {//для старых версий
                        byte[] b = new byte[size];
                        Array.Copy(bytes, offset, b, 0, size);
                        byte[] data = ArchiveHelper.UncompressData(b, (ArchiveHelper.CompressionType)Header.Compress);
                        result = Body.FromByteArray(Header.Version, data, 0, data.Length);
                    }
                }
                else
                {
                    // The compressed body is copied out to its own array so it can be decompressed
                    // as a unit, and the result is parsed from offset 0.
                    byte[] b = new byte[size];
                    Array.Copy(bytes, offset, b, 0, size);
                    byte[] data = ArchiveHelper.UncompressData(b, (ArchiveHelper.CompressionType)Header.Compress);
                    result = Body.FromByteArray(Header.Version, data, 0, data.Length);
                }
            }
            return result;
        }

        public byte[] GetByteArray(uint version)
        {
            // The body is serialized with the header's version, not the version argument; the
            // argument only sizes and formats the header.
            var bodyBytes = Body.ToByteArray(Header.Version);
            if (Header.Compress != 0) // жмем
                bodyBytes = ArchiveHelper.CompressData(bodyBytes, (ArchiveHelper.CompressionType)Header.Compress);
            // SectionLength must be set before the header is serialized so that the written header
            // carries the final length, for example a header plus 100 body bytes plus 4 CRC bytes.
            Header.SectionLength = (uint)(SectionHeader.Size(version) + bodyBytes.Length + 4);//секция + длина данных + CRC
            var arrayBytes = new byte[Header.SectionLength];
            Header.ToByteArray(version).CopyTo(arrayBytes, 0);
            bodyBytes.CopyTo(arrayBytes, SectionHeader.Size(version));

            // The CRC is computed over the header and body only, and stored in the last 4 bytes,
            // which FromByteArray reads back and checks.
            Crc32Hash = ZlibCrc32.Crc32Result(arrayBytes, 0, arrayBytes.Length - 4);
            BitConverter.GetBytes(Crc32Hash).CopyTo(arrayBytes, arrayBytes.Length - 4);

            return arrayBytes;
        }

        /// <summary>
        /// Maps a section name to a new, empty body object; numbered variants such as "Ethernet0"
        /// and "Ethernet1" share one body type. It returns null for null, empty or unlisted names.
        /// </summary>
        private static IBodySection GetBodyByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            switch (name)
            {
                case "DevInfo":
                    return new DevInfo(1);
                case "Settings":
                case "SettingsExt0":
                case "SettingsExt1":
                    return new Settings(1);
                case "Ethernet":
                case "Ethernet0":
                case "Ethernet1":
                    return new Ethernet(1);
                case "ModbusSvr":
                case "ModbusSvr0":
                case "ModbusSvr1":
                    return new ModbusSvr(1);
                case "ModbusCli":
                case "ModbusCli0":
                case "ModbusCli1":
                    return new ModbusCli(1);
                case "Iec104Svr":
                case "Iec104Svr0":
                case "Iec104Svr1":
                    return new Iec104Svr(1);
                case "Iec101Svr":
                case "Iec101Svr0":
                case "Iec101Svr1":
                    return new Iec101Svr(1);
                case "Iec101Cli":
                case "Iec101Cli0":
                case "Iec101Cli1":
                    return new Iec101Cli(1);
                case "Iec61850Cid":
                case "Iec61850Cid0":
                case "Iec61850Cid1":
                    return new Iec61850Cid(1);
                case "DevInfoExt0":
                case "DevInfoExt1":
                    return new DevInfoExt(1, 1);
                case "DInpExt0":
                case "DInpExt1":
                    return new DInpExt(1, 1);
                case "DOutExt0":
                case "DOutExt1":
                    return new DOutExt(1, 1);
                case "AInpExt0":
                case "AInpExt1":
                    return new AInpExt(1, 1);
                case "AOutExt0":
                case "AOutExt1":
                    return new AOutExt(1, 1);
                case "SerialLines0":
                case "SerialLines1":
                    return new SerialLinesExt(1, 1);
                case "SerialLines":
                    return new SerialLines(1);
                case "FLDiagram":
                case "FLDiagram0":
                case "FLDiagram1":
                    return new FLDiagram();
                case "FLByteCode":
                case "FLByteCode0":
                case "FLByteCode1":
                    return new FLByteCode();
                case "TInpExt0":
                case "TInpExt1":
                case "TInpExt2":
                case "TInpExt3":
                case "TInpExt4":
                case "TInpExt5":
                    return new TInpExt(1, 1);
                case "TOutExt0":
                case "TOutExt1":
                case "TOutExt2":
                case "TOutExt3":
                    return new TOutExt(1, 1);
                case "Fmm":
                case "Fmm0":
                case "Fmm1":
                    return new FmmAddrSection(1);
                default:
                    return null;
            }
        }
    }
}
