using DeviceConfiguration;
using System;
using System.Text;


namespace Configuration.Sections
{
    /// <summary>
    /// Header record like the IEC 101 one, but with a 40-byte fixed part. K, W and T0–T3 fill
    /// offsets 21–28, where that header has GeneralSurveyFrequency, so every later field sits six
    /// bytes further on.
    /// </summary>
    public class SettingsServerIec104
    {
        public string Signature { get; set; } = "S104";

        /// <summary>
        /// 40 fixed bytes plus the encoded name and its terminator. The default "Server104" gives
        /// 40 + 10 = 50.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] bytesName = Encoding.UTF8.GetBytes(ServerName + '\0');
                return (ushort)(4 + 2 + 1 + 2 + 2 + 2 + 2 + 1 + 1 + 1 + 1 + 2 + 2 + 2 + 1 + 1 + 1 + 1 + 2 + 2 + 2 + 2 + 1 + 1 + 1 + bytesName.Length);
            }
        }

        // Номер сервера (байт).
        public byte ServerNumber { get; set; }

        // Количество групп конфигурации (ushort).
        public ushort ParameterGroupCount { get; set; }

        // Количество элементов телесигнализации (ushort).
        public ushort TCElementCount { get; set; }

        // Количество элементов телеизмерений (ushort).
        public ushort TIElementCount { get; set; }

        // Количество устройств телеуправления (ushort).
        public ushort TUElementCount { get; set; }

        // Длина адреса канального уровня в байтах (byte).
        public byte ChannelLevelAddressLength { get; set; }

        // Длина общего адреса блока данных типа ASDU в байтах (byte).
        public byte ASDUCommonAddressLength { get; set; }

        // Длина поля причины передачи в байтах (byte).
        public byte COTLength { get; set; }

        // Длина поля адреса информационного объекта в байтах (byte).
        public byte IOAAddressLength { get; set; }
             
        // Общий адрес ASDU (ushort).
        public ushort CommonAddress { get; set; }

        // Параметр k (ushort).
        public ushort K { get; set; }

        // Параметр w (ushort).
        public ushort W { get; set; }

        // Таймаут t0 в секундах (byte).
        public byte T0 { get; set; }

        // Таймаут t1 в секундах (byte).
        public byte T1 { get; set; }
        
        // Таймаут t2 в секундах (byte).
        public byte T2 { get; set; }
        
        // Таймаут t3 в секундах (byte).
        public byte T3 { get; set; }

        public ushort ConfirmationTimeout { get; set; }

        // Период повтора запроса при ошибках в секундах (ushort).
        public ushort RetransmissionTimeout { get; set; }

        public ushort SessionTerminationTimeout { get; set; }

        // Время синхронизации (часы) (ushort).
        public ushort ExpectedSynchronizationTime { get; set; }

        // Наименование сервера (string, переменный размер).
        public string ServerName { get; set; } = "Server104";

        // Учет часового пояса при синхронизации (byte):
        // 0 - нет, 1 - да.
        public byte TimeZoneAccounting { get; set; }

        // Режим однобайтового подтверждения (byte): d0 - первое однобайтовое 
        // подтверждение, d1 - последующие, 0 - выключен, 1 - включен.
        public byte OneByteConfirmationFlag { get; set; }

        // Режим очистки буфера передачи (byte):
        // 0 - не очищать, 1 - очищать.
        public byte TransmissionBufferClearance { get; set; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            // The signature is taken as four raw bytes, and its value does not change the result
            // code.
            Signature = Encoding.UTF8.GetString(bytes, offset + 0, 4);
            ServerNumber = bytes[offset + 6];
            ParameterGroupCount = BitConverter.ToUInt16(bytes, offset + 7);
            TCElementCount = BitConverter.ToUInt16(bytes, offset + 9);
            TIElementCount = BitConverter.ToUInt16(bytes, offset + 11);
            TUElementCount = BitConverter.ToUInt16(bytes, offset + 13);
            ChannelLevelAddressLength = bytes[offset + 15];
            ASDUCommonAddressLength = bytes[offset + 16];
            COTLength = bytes[offset + 17];
            IOAAddressLength = bytes[offset + 18];
            CommonAddress = BitConverter.ToUInt16(bytes, offset + 19);
            K = BitConverter.ToUInt16(bytes, offset + 21);
            W = BitConverter.ToUInt16(bytes, offset + 23);
            T0 = bytes[offset + 25];
            T1 = bytes[offset + 26];
            T2 = bytes[offset + 27];
            T3 = bytes[offset + 28];
            ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 29);
            RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 31);
            SessionTerminationTimeout = BitConverter.ToUInt16(bytes, offset + 33);
            ExpectedSynchronizationTime = BitConverter.ToUInt16(bytes, offset + 35);
            TimeZoneAccounting = bytes[offset + 37];
            OneByteConfirmationFlag = bytes[offset + 38];
            TransmissionBufferClearance = bytes[offset + 39];
            // The length at offset + 4 covers the whole record, so the name spans length − 40
            // bytes. A value under 40 makes GetString throw.
            var stringLength = BitConverter.ToUInt16(bytes, offset + 4);
            ServerName = Encoding.UTF8.GetString(bytes, 40 + offset, stringLength - 40).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(int TSCount, int TICount, int TUCount)
        {
            var bytes = new byte[FullLength];
            // Signature must encode to at least four bytes, or Array.Copy throws. Anything past
            // the fourth byte is dropped.
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 4, 2);
            bytes[6] = ServerNumber;
            Array.Copy(BitConverter.GetBytes(ParameterGroupCount), 0, bytes, 7, 2);
            // These counts come from the caller, not from the count properties. The ushort cast
            // wraps above 65535.
            Array.Copy(BitConverter.GetBytes((ushort)TSCount), 0, bytes, 9, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TICount), 0, bytes, 11, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TUCount), 0, bytes, 13, 2);
            bytes[15] = ChannelLevelAddressLength;
            bytes[16] = ASDUCommonAddressLength;
            bytes[17] = COTLength;
            bytes[18] = IOAAddressLength;
            Array.Copy(BitConverter.GetBytes(CommonAddress), 0, bytes, 19, 2);
            Array.Copy(BitConverter.GetBytes(K), 0, bytes, 21, 2);
            Array.Copy(BitConverter.GetBytes(W), 0, bytes, 23, 2);
            bytes[25] = T0;
            bytes[26] = T1;
            bytes[27] = T2;
            bytes[28] = T3;
            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, bytes, 29, 2);
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, bytes, 31, 2);
            Array.Copy(BitConverter.GetBytes(SessionTerminationTimeout), 0, bytes, 33, 2);
            Array.Copy(BitConverter.GetBytes(ExpectedSynchronizationTime), 0, bytes, 35, 2);
            bytes[37] = TimeZoneAccounting;
            bytes[38] = OneByteConfirmationFlag;
            bytes[39] = TransmissionBufferClearance;
            // The name goes last. The array was sized from the same encoding plus terminator, so
            // these bytes end exactly at the array end.
            Encoding.UTF8.GetBytes(ServerName + '\0').CopyTo(bytes, 40);
            return bytes;
        }
    }
}
