/*
 * Converts a section holding a byte block behind a header of variable size: a 4-byte version, a
 * 4-byte length, a 2-byte offset at which the data starts, then the data. FromByteArray rejects
 * offsets below the 10 fixed header bytes and any length that would run past the section or the
 * array.
 */
using System;
using System.Linq;

namespace Configuration.Sections
{
    public class FLDiagram : DeviceConfiguration.Sections.IBodySection
    {
        const int DiagramDataDefaultOffset = 10;

        public uint DiagrammVersion { get; set; }
        public uint DiagrammLength { get => (uint)DiagramData.Length; }
        public ushort DiagrammOffset { get; set; } = DiagramDataDefaultOffset;
        public byte[] DiagramData { get; set; }

        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            DiagrammVersion = BitConverter.ToUInt32(bytes, offset);
            uint diagramLength = BitConverter.ToUInt32(bytes, offset + 4);
            DiagrammOffset = BitConverter.ToUInt16(bytes, offset + 8);
            if(DiagrammOffset < DiagramDataDefaultOffset)
            {
                return DeviceConfiguration.CfgResultCode.UNSUPPORTED_SECTION_STRUCTURE;
            }
            // e.g. size 50 with offset 12 leaves 38 bytes, so a stored length of 40 is rejected.
            if (diagramLength > size - (long)DiagrammOffset || offset + (long)DiagrammOffset + diagramLength > bytes.Length)
            {
                return DeviceConfiguration.CfgResultCode.UNSUPPORTED_SECTION_STRUCTURE;
            }
            DiagramData = new byte[diagramLength];
            Array.Copy(bytes, offset + DiagrammOffset, DiagramData, 0, diagramLength);
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // The header is DiagrammOffset bytes long, so an offset above 10 writes zeros between
            // byte 10 and the data; whatever stood there on read is not kept. The offset must stay
            // at least 10 for the three copies to fit.
            byte[] byteArray = new byte[DiagrammOffset];
            Array.Copy(BitConverter.GetBytes(DiagrammVersion), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(DiagrammLength), 0, byteArray, 4, 4);
            Array.Copy(BitConverter.GetBytes(DiagrammOffset), 0, byteArray, 8, 2);
            byteArray = byteArray.Concat(DiagramData).ToArray();
            return byteArray;
        }
    }
}
