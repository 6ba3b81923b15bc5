/*
 * Converts a section between bytes and objects, where the bytes are a 4-byte version, a 4-byte
 * length, an opaque byte block of that length, two one-byte counts, a 6-byte record per discrete
 * and then per analog output signal, and finally every signal name as zero-terminated UTF-8 in the
 * same order. FLByteCode owns both signal lists and drives OutputSignalProperties, which handles
 * only the fixed 6-byte part, while the names are read and written by the section after all
 * records. FromByteArray and ToByteArray mirror each other step for step, so a layout change in
 * one needs the same change in the other.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Linq;

namespace Configuration.Sections
{
    public class FLByteCode : DeviceConfiguration.Sections.IBodySection
    {
        public uint BytecodeVersion { get; set; }
        /// <summary>
        /// Derived from BytecodeData, so the length written is always the array's current size, and
        /// BytecodeData must be set before ToByteArray.
        /// </summary>
        public uint BytecodeLength { get => (uint)BytecodeData.Length; }
        public byte[] BytecodeData { get; set; }
        /// <summary>
        /// Counts are stored in one byte, so each list can describe at most 255 signals; a 256th
        /// entry makes the cast wrap to 0.
        /// </summary>
        public byte NumDiscreteOutputSignals { get => (byte)DiscreteOutputSignalProps.Count; }
        public byte NumAnalogOutputSignals { get => (byte)AnalogOutputSignalProps.Count; }
        public ObservableCollection<OutputSignalProperties> DiscreteOutputSignalProps { get; set; } = new ObservableCollection<OutputSignalProperties>();
        public ObservableCollection<OutputSignalProperties> AnalogOutputSignalProps { get; set; } = new ObservableCollection<OutputSignalProperties>();

        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // BitConverter uses the platform byte order, matching the GetBytes calls in
            // ToByteArray.
            BytecodeVersion = BitConverter.ToUInt32(bytes, offset);
            uint bytecodeLength = BitConverter.ToUInt32(bytes, offset + 4);
            // Long arithmetic keeps the sums from overflowing; e.g. size 20 leaves 12 bytes after
            // the two header fields, so a stored length of 15 is rejected before anything is
            // copied.
            if (bytecodeLength > size - 8L || offset + 8L + bytecodeLength > bytes.Length)
            {
                return DeviceConfiguration.CfgResultCode.UNSUPPORTED_SECTION_STRUCTURE;
            }
            BytecodeData = new byte[bytecodeLength];
            Array.Copy(bytes, offset + 8, BytecodeData, 0, bytecodeLength);
            offset += 8 + (int)bytecodeLength;
            byte numDiscreteOutputSignals = bytes[offset];
            byte numAnalogOutputSignals = bytes[offset + 1];
            offset += 2;
            // Clearing first makes a parse replace earlier content rather than append to it.
            DiscreteOutputSignalProps.Clear();
            AnalogOutputSignalProps.Clear();
            // Each record is a ushort order plus a uint id, so offset always advances by 6
            // whatever the content.
            for ( int i = 0; i< numDiscreteOutputSignals; i++ )
            {
                OutputSignalProperties temp = new OutputSignalProperties();
                temp.FromByteArray(bytes, offset);
                DiscreteOutputSignalProps.Add(temp);
                offset += 6;
            }
            for (int i = 0; i < numAnalogOutputSignals; i++)
            {
                OutputSignalProperties temp = new OutputSignalProperties();
                temp.FromByteArray(bytes, offset);
                AnalogOutputSignalProps.Add(temp);
                offset += 6;
            }
            // Names follow all records and are assigned by index, so both record loops must run
            // first; each name ends with one zero byte, which the + 1 skips.
            for (int i = 0; i < numDiscreteOutputSignals; i++)
            {
                int nameLength = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
                DiscreteOutputSignalProps[i].Name = Encoding.UTF8.GetString(bytes, offset, nameLength);
                offset += nameLength + 1;
            }
            for (int i = 0; i < numAnalogOutputSignals; i++)
            {
                int nameLength = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
                AnalogOutputSignalProps[i].Name = Encoding.UTF8.GetString(bytes, offset, nameLength);
                offset += nameLength + 1;
            }

            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // A null Name concatenates to just the terminator, so it is written as an empty name.
            string discreteNamesStr = string.Concat(DiscreteOutputSignalProps.Select(sp => sp.Name + "\0"));
            byte[] arrDscrName = Encoding.UTF8.GetBytes(discreteNamesStr);
            string analogNamesStr = string.Concat(AnalogOutputSignalProps.Select(sp => sp.Name + "\0"));
            byte[] arrAnlgName = Encoding.UTF8.GetBytes(analogNamesStr);

            // Fixed 8-byte header with version at 0 and length at 4; every later part is appended
            // in the order FromByteArray reads it.
            byte[] byteArray = new byte[8];
            Array.Copy(BitConverter.GetBytes(BytecodeVersion), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(BytecodeLength), 0, byteArray, 4, 4);
            byteArray = byteArray.Concat(BytecodeData).ToArray();
            byte[] arrNumSignals = new byte[] { NumDiscreteOutputSignals, NumAnalogOutputSignals };
            byteArray = byteArray.Concat(arrNumSignals).ToArray();
            foreach (var props in DiscreteOutputSignalProps)
            {
                byteArray = byteArray.Concat(props.ToByteArray(version)).ToArray();
            }
            foreach (var props in AnalogOutputSignalProps)
            {
                byteArray = byteArray.Concat(props.ToByteArray(version)).ToArray();
            }
            byteArray = byteArray.Concat(arrDscrName).ToArray();
            byteArray = byteArray.Concat(arrAnlgName).ToArray();

            return byteArray;
        }
    }

    /// <summary>
    /// One output signal entry; its own methods carry only OutputOrder and SignalIdentifier, while
    /// Name is read and written by the owning section.
    /// </summary>
    public class OutputSignalProperties
    {
        public ushort OutputOrder { get; set; }
        public uint SignalIdentifier { get; set; }

        public string Name = "";

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            OutputOrder = BitConverter.ToUInt16(bytes, offset);
            SignalIdentifier = BitConverter.ToUInt32(bytes, offset + 2);

            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] byteArray = new byte[6];
            Array.Copy(BitConverter.GetBytes(OutputOrder), 0, byteArray, 0, 2);
            Array.Copy(BitConverter.GetBytes(SignalIdentifier), 0, byteArray, 2, 4);
            return byteArray;
        }
    }
}
