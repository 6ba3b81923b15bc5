using DeviceConfiguration;
using System;
using System.Text;


namespace Configuration.Sections
{
    /// <summary>
    /// Variable-length record: a 2-byte total length, 41 bytes of fixed fields, then the UTF-8
    /// group name ending with one zero byte.
    /// </summary>
    public class ConfigurationGroup
    {
        /// <summary>
        /// The 43 fixed bytes plus the encoded name and its terminator. The default "NameGroup"
        /// gives 43 + 10 = 53. Above 65535 the cast wraps, and the stored length no longer covers
        /// the record.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] bytesName = Encoding.UTF8.GetBytes(GroupName + '\0');
                return (ushort)(2 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 4 + 4 + 4 + 4 + 4 + 2 + 2 + 4 + 4 + bytesName.Length);
            }
        }

        // Идентификатор группы.
        public byte GroupIdentifier { get; set; }

        // Тип данных группы: 0 – битовый, 1 – байтовый, в диапазоне 0..255, 
        // 2 – байтовый, в диапазоне -128..127, 3 – знаковый short, 4 – беззнаковый short, 
        // 5 – знаковый int, 6 – беззнаковый int, 7 – float.
        public byte DataType { get; set; }

        // Тип ASDU, передаваемый при циклической передаче (byte).
        public byte CyclicTransmissionASDUType { get; set; }

        // Тип ASDU, передаваемый при фоновом сканировании (byte).
        public byte BackgroundScanningASDUType { get; set; }

        // Тип ASDU, передаваемый при спонтанной передаче (byte).
        public byte SporadicTransmissionASDUType { get; set; }

        // Тип ASDU, передаваемым при генеральном опросе (byte).
        public byte GeneralSurveyASDUType { get; set; }

        // Тип ASDU, передаваемым при общем счетном опросе
        // (byte).
        public byte CounterSurveyASDUType { get; set; }

        // Тип ASDU, передаваемым при групповом опросе
        // (byte).
        public byte GroupSurveyASDUType { get; set; }

        // Тип ASDU, передаваемым при групповом счетном
        // опросе (byte).
        public byte CounterGroupSurveyASDUType { get; set; }

        // Верхний предел значения группы (float).
        public float UpperLimit { get; set; }

        // Нижний предел значения группы (float).
        public float LowerLimit { get; set; }

        // Масштабный коэффициент группы (float).
        public float ScaleFactor { get; set; }

        // Нижняя граница группы (float).
        public float LowerBoundary { get; set; }

        // Верхняя граница группы (float).
        public float UpperBoundary { get; set; }

        // Период циклической передачи (ushort).
        public ushort CyclicTransmissionPeriod { get; set; }

        // Период фонового сканирования (ushort).
        public ushort BackgroundScanningPeriod { get; set; }

        // Абсолютная апертура (float).
        public float AbsoluteAperture { get; set; }

        // Относительная апертура (процент) (float).
        public float RelativeAperture { get; set; }

        // Наименование группы (string, переменный размер).
        public string GroupName { get; set; } = "NameGroup";

        /// <summary>
        /// The stored length at offset counts the whole record, including the prefix itself, so the
        /// name takes length − 43 bytes. A stored length under 43 gives a negative count, and
        /// GetString throws.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            GroupIdentifier = bytes[2 + offset];
            DataType = bytes[3 + offset];
            CyclicTransmissionASDUType = bytes[4 + offset];
            BackgroundScanningASDUType = bytes[5 + offset];
            SporadicTransmissionASDUType = bytes[6 + offset];
            GeneralSurveyASDUType = bytes[7 + offset];
            CounterSurveyASDUType = bytes[8 + offset];
            GroupSurveyASDUType = bytes[9 + offset];
            CounterGroupSurveyASDUType = bytes[10 + offset];
            UpperLimit = BitConverter.ToSingle(bytes, 11 + offset);
            LowerLimit = BitConverter.ToSingle(bytes, 15 + offset);
            ScaleFactor = BitConverter.ToSingle(bytes, 19 + offset);
            LowerBoundary = BitConverter.ToSingle(bytes, 23 + offset);
            UpperBoundary = BitConverter.ToSingle(bytes, 27 + offset);
            CyclicTransmissionPeriod = BitConverter.ToUInt16(bytes, 31 + offset);
            BackgroundScanningPeriod = BitConverter.ToUInt16(bytes, 33 + offset);
            AbsoluteAperture = BitConverter.ToSingle(bytes, 35 + offset);
            RelativeAperture = BitConverter.ToSingle(bytes, 39 + offset);
            var stringLength = BitConverter.ToUInt16(bytes, offset + 0);
            // Trim removes the terminator and any further zero padding at either end. FullLength
            // recomputed afterwards is shorter than the stored length when the name was padded.
            GroupName = Encoding.UTF8.GetString(bytes, 43 + offset, stringLength - 43).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            var bytes = new byte[FullLength];
            // FullLength is ushort, so GetBytes yields exactly the two bytes copied here. An int
            // type would select the four-byte overload.
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 0, 2);
            bytes[2] = GroupIdentifier;
            bytes[3] = DataType;
            bytes[4] = CyclicTransmissionASDUType;
            bytes[5] = BackgroundScanningASDUType;
            bytes[6] = SporadicTransmissionASDUType;
            bytes[7] = GeneralSurveyASDUType;
            bytes[8] = CounterSurveyASDUType;
            bytes[9] = GroupSurveyASDUType;
            bytes[10] = CounterGroupSurveyASDUType;
            Array.Copy(BitConverter.GetBytes(UpperLimit), 0, bytes, 11, 4);
            Array.Copy(BitConverter.GetBytes(LowerLimit), 0, bytes, 15, 4);
            Array.Copy(BitConverter.GetBytes(ScaleFactor), 0, bytes, 19, 4);
            Array.Copy(BitConverter.GetBytes(LowerBoundary), 0, bytes, 23, 4);
            Array.Copy(BitConverter.GetBytes(UpperBoundary), 0, bytes, 27, 4);
            Array.Copy(BitConverter.GetBytes(CyclicTransmissionPeriod), 0, bytes, 31, 2);
            Array.Copy(BitConverter.GetBytes(BackgroundScanningPeriod), 0, bytes, 33, 2);
            Array.Copy(BitConverter.GetBytes(AbsoluteAperture), 0, bytes, 35, 4);
            Array.Copy(BitConverter.GetBytes(RelativeAperture), 0, bytes, 39, 4);
            // The name goes last. The array was sized from the same encoding plus terminator, so
            // these bytes end exactly at the array end.
            Encoding.UTF8.GetBytes(GroupName + '\0').CopyTo(bytes, 43);
            return bytes;
        }
    }
}
