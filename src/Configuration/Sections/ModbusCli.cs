/*
 * Encodes and decodes a client section as a flat run of client blocks with no stored count. Each
 * block is a common-settings header followed by its devices, and each device is a settings header
 * followed by memory-map elements of three kinds. Parsing walks forward through the buffer, taking
 * device and element counts from the headers it has just read and advancing by each part's
 * computed length. Writing concatenates the parts in the same order and fills counts and length
 * fields from the current lists and strings, so those fields need no upkeep between edits.
 * Multi-byte numbers use BitConverter's native byte order.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using DeviceConfiguration;
using DeviceConfiguration.Sections;

namespace Configuration.Sections
{
    /* Список клиентских серверов */
    public class ModbusCli : IBodySection
    {
        /// <summary> Список клиентов Мастер поля </summary>
        public ObservableCollection<ClientModbus> ClientModbusList { get; set; } = new ObservableCollection<ClientModbus>();

        /// <summary> Версия формата </summary>
        public UInt32 Version { get; set; } = 1;

        public ModbusCli(UInt32 version)
        {
            Version = version;
        }

        public ModbusCli(uint address, uint version)
        {
            Version = version;
        }

        /// <summary> Разбор раздела конфигурации </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The list is cleared first, so parsing into an existing object replaces its clients
            // instead of appending to them.
            ClientModbusList.Clear();
            int clientOffset = 0;
            // Clients are read until size bytes are consumed. Every client header encodes to at
            // least 17 bytes, so each pass moves clientOffset forward.
            while (clientOffset < size)
            {
                ClientModbus clientMaster = new ClientModbus();
                clientMaster.FromByteArray(bytes, offset + clientOffset);
                ClientModbusList.Add(clientMaster);
                // The step is the length the parsed client re-encodes to, so parsing relies on
                // each block re-encoding to exactly the bytes it was read from.
                clientOffset += clientMaster.ToByteArray().Length;
            }
            return CfgResultCode.SUCCESS;
        }
        /// <summary> Формирование секции клиентов </summary>
        public byte[] ToByteArray(uint version)
        {
            // Формируем раздел конфигурации
            byte[] Result = new byte[0];
            foreach (ClientModbus clientModbus in ClientModbusList)
            {
                // Clients are written back to back in list order, the same order FromByteArray
                // reads them.
                Result = Result.Concat(clientModbus.ToByteArray()).ToArray();
            }
            return Result;
        }
        public static ModbusCli GetDefaultConfig(uint version = 1)
        {
            ModbusCli Result = new ModbusCli(version);
            // Builds six clients, each with no name and one device carrying one default TS, TI and
            // TU element. Traced: the TS and TI elements are 9 bytes each, the TU element is 26
            // and the device settings are 28, so a device is 72 bytes. With the 17-byte unnamed
            // header, each client is 89 bytes and the section is 534.
            for (int i = 0; i < 6; i++)
            {
                ClientModbus client = new ClientModbus();
                DeviceClient deviceClient = new DeviceClient();
                deviceClient.CardData.ElementCardDataList.Add(new TSElement());
                deviceClient.CardData.ElementCardDataList.Add(new TIElement());
                deviceClient.CardData.ElementCardDataList.Add(new TUElement());
                client.DeviceClientList.Add(deviceClient);
                Result.ClientModbusList.Add(client);
            }
            return Result;
        }

    }

    /* Список мастеров*/
    public class ClientModbus
    {
        ///<summary>Разбор данных из файла конфигурации</summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            // The header is read first because its DeviceCount decides how many device blocks
            // follow.
            this.CommonSettingsClient.FromByteArray(bytes, offset);
            // FullLength is recomputed from the parsed name, not taken from the stored length
            // field. The two agree when the stored name region is the name plus exactly one
            // terminator.
            offset += this.CommonSettingsClient.FullLength;
            // Devices are appended without clearing DeviceClientList, so this expects a fresh
            // object, which ModbusCli.FromByteArray supplies.
            for (int i = 0; i < this.CommonSettingsClient.DeviceCount; i++)
            {
                DeviceClient device = new DeviceClient();
                device.FromByteArray(bytes, offset);
                DeviceClientList.Add(device);
                offset += device.ToByteArray().Length;
            }
            return CfgResultCode.SUCCESS;
        }
        /// <summary>Получение массива байтов для записи в файл конфигурации</summary>
        public byte[] ToByteArray()
        {
            // The device-count byte comes from the list size, not from DeviceCount, so the written
            // header matches the devices that follow. More than 255 devices would wrap in the byte
            // cast.
            byte[] Result = this.CommonSettingsClient.ToByteArray((byte)this.DeviceClientList.Count);
            foreach (DeviceClient deviceClient in DeviceClientList)
            {
                Result = Result.Concat(deviceClient.ToByteArray()).ToArray();
            }
            return Result;
        }
        /// <summary>Секция общих установок мастера</summary>
        public CommonSettingsClient CommonSettingsClient { get; set; } = new CommonSettingsClient();
        /// <summary>Cписок удаленных серверов Mодбас</summary>
        public ObservableCollection<DeviceClient> DeviceClientList { get; set; } = new ObservableCollection<DeviceClient>();
    }
    /// <summary>Секция общих установок мастера</summary>
    public class CommonSettingsClient
    {
        /// <summary>Смещение размера секции общих установок мастера</summary>
        public ushort FullLength => (ushort)(4 + 2 + 1 + 1 + 2 + 2 + 4 + Encoding.UTF8.GetBytes(ClientName + '\0').Length);
        ///<summary>Сигнатура начала секции общих установок</summary>
        public string Signature { get; set; } = "MbCl";
        /// <summary>Идентификатор клиента</summary>
        public byte ClientIdentifier { get; set; }
        /// <summary>Количество подчиненных серверов мастера </summary>
        public byte DeviceCount { get; set; }
        /// <summary>  Задержка перехода в основной режим опроса серверов</summary>
        public ushort TransitionDelay { get; set; }
        /// <summary> Время ожидания ответа </summary>
        public ushort ResponseTimeout { get; set; }
        /// <summary> Задержка запроса к следующему серверу</summary>
        public uint NextDeviceDelay { get; set; }
        /// <summary> Имя мастера </summary>
        public string ClientName { get; set; }
        /// <summary>Разбор данных из файла конфигурации </summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            // Layout read here and written by ToByteArray: bytes 0-3 signature, 4-5 block length,
            // 6 client identifier, 7 device count, 8-9 transition delay, 10-11 response timeout,
            // 12-15 next-device delay, then the null-terminated UTF-8 name from byte 16. The
            // signature is read but not compared with anything.
            this.Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            this.ClientIdentifier = bytes[offset + 6];
            this.DeviceCount = bytes[offset + 7];
            this.TransitionDelay = BitConverter.ToUInt16(bytes, offset + 8);
            this.ResponseTimeout = BitConverter.ToUInt16(bytes, offset + 10);
            this.NextDeviceDelay = BitConverter.ToUInt32(bytes, offset + 12);
            // The name region runs from byte 16 to the stored block length, terminator included,
            // and nulls are then trimmed. Example: a stored length of 19 gives 3 bytes, such as
            // "M1" plus its terminator. A stored length below 16 makes the count negative, and
            // GetString throws.
            int clientNameLength = BitConverter.ToUInt16(bytes, 4 + offset);
            this.ClientName = Encoding.UTF8.GetString(bytes, 16 + offset, clientNameLength - 16).Trim('\0');
            return CfgResultCode.SUCCESS;
        }
        /// <summary>Получение массива байтов для записи в файл конфигурации </summary>
        public byte[] ToByteArray(byte deviceCount)
        {
            // FullLength is 16 fixed bytes plus the encoded name and one terminator. A null
            // ClientName concatenates to a lone terminator, which gives 17.
            byte[] Result = new byte[this.FullLength];
            byte[] UTF8Name = Encoding.UTF8.GetBytes(this.ClientName + '\0');
            // Only the first 4 encoded bytes of Signature are written. It must encode to at least
            // 4 bytes, or Array.Copy throws.
            Array.Copy(Encoding.UTF8.GetBytes(this.Signature), 0, Result, 0, 4);
            Array.Copy(BitConverter.GetBytes(this.FullLength), 0, Result, 4, 2);
            Result[6] = this.ClientIdentifier;
            // The count stored here is the caller's deviceCount, not the DeviceCount property.
            Result[7] = deviceCount;
            Array.Copy(BitConverter.GetBytes(this.TransitionDelay), 0, Result, 8, 2);
            Array.Copy(BitConverter.GetBytes(this.ResponseTimeout), 0, Result, 10, 2);
            Array.Copy(BitConverter.GetBytes(this.NextDeviceDelay), 0, Result, 12, 4);
            Array.Copy(UTF8Name, 0, Result, 16, UTF8Name.Length);
            return Result;
        }
    }
    /// <summary>Секция описания удаленного сервера</summary>
    public class DeviceClient
    {
        /// <summary>Секция настроек серверва Смещение размера секции общих установок удаленного сервера</summary>
        public SettingsDeviceConfig SettingsDevice { get; set; } = new SettingsDeviceConfig();
        /// <summary>  Смещение размера секции структуры карты памяти</summary>
        public int FullLength => this.SettingsDevice.FullLength + this.CardData.FullLength;
        /// <summary>Секция данных карты памяти</summary>
        public CardDataDevice CardData { get; set; } = new CardDataDevice();
        /// <summary>Разбор данных секции из конфигурационного файла </summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            // Settings come first because their MemoryMapElementCount tells CardData how many
            // elements to read after them.
            this.SettingsDevice.FromByteArray(bytes, offset);
            offset += this.SettingsDevice.FullLength;
            this.CardData.FromByteArray(bytes, offset, this.SettingsDevice.MemoryMapElementCount);
            return CfgResultCode.SUCCESS;
        }
        /// <summary>Получение массива байтов для записи в файл конфигурации. </summary>
        public byte[] ToByteArray()
        {
            // The element count in the settings header comes from the element list, so changing
            // MemoryMapElementCount alone does not change what is written.
            byte[] Result = this.SettingsDevice.ToByteArray((ushort)this.CardData.ElementCardDataList.Count)
                .Concat(this.CardData.ToByteArray()).ToArray();
            return Result;
        }
    }
    /// <summary>
    /// Device settings block: bytes 0-3 signature, 4-5 block length, 6-7 device identifier, 8
    /// device address, 9 time-sync code, 10-11 memory-map element count, then DeviceName and
    /// ObjectName from byte 12, each UTF-8 and null-terminated. With the default names the text is
    /// 10 + 1 + 4 + 1 = 16 bytes, so FullLength is 28.
    /// </summary>
    public class SettingsDeviceConfig
    {
        /// <summary>Смещение размера  секции общих установок удаленного сервера</summary>
        public ushort FullLength => (ushort)(12 + Encoding.UTF8.GetBytes(DeviceName + '\0' + ObjectName + '\0').Length);
        /// <summary>Сигнатура начала секции общих установок удаленного сервера</summary>
        public string Signature { get; set; } = "MbDv";
        /// <summary>Идентификатор сервера</summary>
        public ushort DeviceID { get; set; }
        /// <summary>Адрес сервера</summary>
        public byte DeviceAddress { get; set; }
        /// <summary>Код метода синхронизации времени </summary>
        public byte SyncMethodCode { get; set; }
        /// <summary>Количество элементов карты памяти сервера </summary>
        public ushort MemoryMapElementCount { get; set; }
        /// <summary>Название сервера</summary>
        public string DeviceName { get; set; } = "Алтей";
        /// <summary>Название объекта</summary>
        public string ObjectName { get; set; } = "МТ";
        /// <summary>Разбор данных из конфигурационного файла </summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            this.Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            this.DeviceID = BitConverter.ToUInt16(bytes, offset + 6);
            this.DeviceAddress = bytes[offset + 8];
            this.SyncMethodCode = bytes[offset + 9];
            this.MemoryMapElementCount = BitConverter.ToUInt16(bytes, offset + 10);
            int deviceNameLength = BitConverter.ToUInt16(bytes, 4 + offset);
            // The read stops one byte short of the block end, which drops the final terminator,
            // and then splits on the remaining null. The first part becomes DeviceName and the
            // second ObjectName. A name containing '\0' shifts the parts, and a region with no
            // null yields one part, so indexing [1] throws.
            string[] deviceObject = Encoding.UTF8.GetString(bytes, 12 + offset, deviceNameLength - 12 - 1).Split('\0');
            this.DeviceName = deviceObject[0];
            this.ObjectName = deviceObject[1];
            return CfgResultCode.SUCCESS;
        }
        /// <summary>Получение массива байтов для записи в файл конфигурации</summary>
        public byte[] ToByteArray(ushort memoryMapCount)
        {
            byte[] Result = new byte[this.FullLength];
            // Each name carries its own terminator, which matches the split in FromByteArray.
            byte[] UTF8Name = Encoding.UTF8.GetBytes(this.DeviceName + '\0' + this.ObjectName + '\0');
            Array.Copy(Encoding.UTF8.GetBytes(this.Signature), 0, Result, 0, 4);
            Array.Copy(BitConverter.GetBytes(this.FullLength), 0, Result, 4, 2);
            Array.Copy(BitConverter.GetBytes(this.DeviceID), 0, Result, 6, 2);
            Result[8] = this.DeviceAddress;
            Result[9] = this.SyncMethodCode;
            // The count written is the caller's memoryMapCount, not MemoryMapElementCount.
            Array.Copy(BitConverter.GetBytes(memoryMapCount), 0, Result, 10, 2);
            Array.Copy(UTF8Name, 0, Result, 12, UTF8Name.Length);
            return Result;
        }
    }

    /// <summary>
    /// Holds one device's memory-map elements in file order. The block has no header of its own, so
    /// the element count lives in the device settings.
    /// </summary>
    public class CardDataDevice
    {
        /// <summary>
        /// Sums each element's encoded length, so every read of this property serializes every
        /// element again.
        /// </summary>
        public int FullLength
        {
            get
            {
                int result = 0;
                foreach (ICardDataElement cardElement in this.ElementCardDataList)
                {
                    result += cardElement.ToByteArray().Length;
                }
                return result;
            }
        }
        public ObservableCollection<ICardDataElement> ElementCardDataList { get; set; } = new ObservableCollection<ICardDataElement>();

        public CfgResultCode FromByteArray(byte[] bytes, int offset, int countCardDataDevices)
        {
            // Clearing first makes a re-parse replace the elements.
            this.ElementCardDataList.Clear();
            for (int i = 0; i < countCardDataDevices; i++)
            {
                // The first byte of each element selects its type: 1 is TS, 2 is TI, 3 is TU. Any
                // other value matches no case and leaves offset unchanged, so the remaining
                // iterations read the same byte and add nothing.
                byte cardDataDeviceIdentifier = bytes[offset];

                switch (cardDataDeviceIdentifier)
                {
                    case 0x01:
                        TSElement ts = new TSElement();
                        ts.FromByteArray(bytes, offset);
                        this.ElementCardDataList.Add(ts);
                        // Each element advances offset by its own computed FullLength. For TS and
                        // TI this equals the stored length field when the names re-encode to the
                        // same bytes.
                        offset += ts.FullLength;
                        break;
                    case 0x02:
                        TIElement ti = new TIElement();
                        ti.FromByteArray(bytes, offset);
                        this.ElementCardDataList.Add(ti);
                        offset += ti.FullLength;
                        break;
                    case 0x03:
                        TUElement tu = new TUElement();
                        tu.FromByteArray(bytes, offset);
                        this.ElementCardDataList.Add(tu);
                        offset += tu.FullLength;
                        break;
                }
            }
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray()
        {
            // Elements are copied back to back into an array sized by FullLength. Each element is
            // encoded twice here, once to copy it and once to measure the step.
            byte[] Result = new byte[FullLength];
            int elementOffset = 0;
            foreach (ICardDataElement cardElement in this.ElementCardDataList)
            {
                cardElement.ToByteArray().CopyTo(Result, elementOffset);
                elementOffset += cardElement.ToByteArray().Length;
            }
            return Result;
        }
    }
    /// <summary>
    /// Binary-signal element: byte 0 is type 1, 1-2 start address, 3-4 element length, 5 Modbus
    /// function, 6 signal count, 7 bit number. Then come CountTS four-byte signal identifiers, and
    /// then the names joined by nulls with one trailing null.
    /// </summary>
    public class TSElement : ICardDataElement
    {
        public byte IdentifierTypeElement { get; set; } = 0x01;
        public ushort StartAddress { get; set; }
        public byte ModbusCommand { get; set; }
        public ushort FullLength
        {
            get
            {
                string str = string.Join("\0", this.IdentifiersNames) + '\0';
                byte[] UTF8Name = Encoding.UTF8.GetBytes(str);
                // Example: CountTS 2 with names "A" and "B" encodes "A\0B\0" as 4 bytes, giving 8
                // + 8 + 4 = 20.
                return (ushort)(8 + 4 * this.CountTS + UTF8Name.Length);
            }
        }
        public byte CountTS { get; set; }
        public byte NumberBit { get; set; }
        public uint[] SignalIdentifiers { get; set; } = new uint[0];
        public string[] IdentifiersNames { get; set; } = new string[0];
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            this.IdentifierTypeElement = bytes[offset];
            this.StartAddress = BitConverter.ToUInt16(bytes, offset + 1);
            this.ModbusCommand = bytes[offset + 5];
            this.CountTS = bytes[offset + 6];
            this.NumberBit = bytes[offset + 7];
            // CountTS sizes the identifier array. The names are not tied to it and may differ in
            // number.
            this.SignalIdentifiers = new uint[this.CountTS];
            for (int i = 0; i < this.CountTS; i++)
            {
                this.SignalIdentifiers[i] = BitConverter.ToUInt32(bytes, offset + 8 + i * 4);
            }
            this.IdentifiersNames = new string[this.CountTS];
            int identifierNameLength = BitConverter.ToUInt16(bytes, 3 + offset);
            // The name region runs from after the identifiers to the stored length minus the final
            // terminator, and is split on nulls. An empty name list is written as a single null,
            // so it reads back as one empty name.
            this.IdentifiersNames = Encoding.UTF8.GetString(bytes, 8 + 4 * this.CountTS + offset, identifierNameLength - (8 + 4 * this.CountTS) - 1).Split('\0');
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            string str = string.Join("\0", this.IdentifiersNames) + '\0';
            byte[] UTF8Name = Encoding.UTF8.GetBytes(str);
            byte[] Result = new byte[this.FullLength];

            Result[0] = this.IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(this.StartAddress), 0, Result, 1, 2);
            // The length is written at bytes 3-4 so that FromByteArray can find where the names
            // end.
            Array.Copy(BitConverter.GetBytes(this.FullLength), 0, Result, 3, 2);
            Result[5] = this.ModbusCommand;
            Result[6] = this.CountTS;
            Result[7] = this.NumberBit;

            // The loop indexes SignalIdentifiers up to CountTS, so the array must hold at least
            // CountTS entries or an IndexOutOfRangeException is thrown.
            for (int i = 0; i < this.CountTS; i++)
            {
                BitConverter.GetBytes(this.SignalIdentifiers[i]).CopyTo(Result, 8 + 4 * i);
            }

            UTF8Name.CopyTo(Result, 8 + 4 * this.CountTS);

            return Result;
        }
    }
    /// <summary> Элемент карты памяти "Измерение целочисленных аналоговых величин" </summary>
    public class TIElement : ICardDataElement
    {
        /// <summary> Идентификатор типа элемента</summary>
        public byte IdentifierTypeElement { get; set; } = 0x02;
        /// <summary> Стартовый адрес в карте памяти удаленного сервера</summary>
        public ushort StartAddress { get; set; }
        /// <summary> Функция модбас</summary>
        public byte ModbusCommand { get; set; }
        /// <summary> Количество аналоговых величин </summary>
        public byte CountTI { get; set; }
        /// <summary> Код кодирования данных </summary>
        public byte CodeDataType { get; set; }
        /// <summary> Код типа данных </summary>
        public byte EncodingCode { get; set; }
        /// <summary> Уникальные идентификаторы аналоговых величин </summary>
        public uint[] SignalIdentifiers { get; set; } = new uint[0];
        /// <summary> Массив названий аналоговых величин </summary>
        public string[] IdentifiersNames { get; set; } = new string[0];
        /// <summary>
        /// Computed as for TSElement: 8 fixed bytes, 4 per identifier, and the joined names with
        /// their terminators.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                string str = string.Join("\0", this.IdentifiersNames) + '\0';
                byte[] UTF8Name = Encoding.UTF8.GetBytes(str);
                return (ushort)(8 + 4 * this.CountTI + UTF8Name.Length);
            }
        }

        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        { 

            this.IdentifierTypeElement = bytes[offset];
            this.StartAddress = BitConverter.ToUInt16(bytes, offset + 1);
            this.ModbusCommand = bytes[offset + 5];
            this.CountTI = bytes[offset + 6];
            byte infoWriteByte = bytes[offset + 7];
            // Byte 7 is split: bits 0-1 go to EncodingCode and bits 2-4 to CodeDataType, while
            // bits 5-7 are ignored. Example: 0x0D (13) gives EncodingCode 1 and CodeDataType 3.
            this.EncodingCode = (byte)((infoWriteByte)&3);
            this.CodeDataType = (byte)((infoWriteByte >> 2)&7);
            this.SignalIdentifiers = new uint[this.CountTI];
            for (int i = 0; i < this.CountTI; i++)
            {
                this.SignalIdentifiers[i] = BitConverter.ToUInt32(bytes, offset + 8 + i * 4);
            }
            this.IdentifiersNames = new string[this.CountTI];
            int identifierNameLength = BitConverter.ToUInt16(bytes, 3 + offset);
            this.IdentifiersNames = Encoding.UTF8.GetString(bytes, 8 + 4 * this.CountTI + offset, identifierNameLength - (8 + 4 * this.CountTI) - 1).Split('\0');
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray()
        {
            string str = string.Join("\0", this.IdentifiersNames) + '\0';
            byte[] UTF8Name = Encoding.UTF8.GetBytes(str);
            byte[] Result = new byte[this.FullLength];

            Result[0] = this.IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(this.StartAddress), 0, Result, 1, 2);
            Array.Copy(BitConverter.GetBytes(this.FullLength), 0, Result, 3, 2);
            Result[5] = this.ModbusCommand;
            Result[6] = this.CountTI;
            // Reverses the split done in FromByteArray. EncodingCode must fit in 2 bits and
            // CodeDataType in 3 for both to read back unchanged, since wider values overlap or
            // spill into other bits.
            Result[7] = (byte)((this.CodeDataType << 2) | this.EncodingCode);
            for (int i = 0; i < this.CountTI; i++)
            {
                BitConverter.GetBytes(this.SignalIdentifiers[i]).CopyTo(Result, 8 + 4 * i);
            }

            UTF8Name.CopyTo(Result, 8 + 4 * this.CountTI);

            return Result;
        }
    }
    /// <summary>  Секция элемента TYElement - автоматическое управление (ТУ телеуправление) </summary>
    public class TUElement : ICardDataElement
    {
        /// <summary> Идентификатор типа элемента </summary>
        public byte IdentifierTypeElement { get; set; } = 0x03;
        /// <summary> Стартовый адрес в карте памяти удаленного сервера</summary>
        public ushort StartAddress { get; set; }
        /// <summary> Код функции записи </summary>
        public byte ModbusCommand { get; set; }
        /// <summary> Уникальный идентификатор сигнала  </summary>
        public uint SignalIdentifiers { get; set; }
        /// <summary> Значение при включении</summary>
        public ushort ON_Value { get; set; }
        /// <summary> Значение при выключении</summary>
        public ushort OFF_Value { get; set; }
        /// <summary> Продолжительность посылки</summary>
        public uint Duration { get; set; }
        /// <summary> Имя элемента </summary>
        public string IdentifiersNames { get; set; } = "TUElement";
        /// <summary>
        /// Command element with a fixed 16-byte head: byte 0 is type 3, 1-2 start address, 3 write
        /// function, 4-5 on value, 6-7 off value, 8-11 duration, 12-15 signal identifier, then the
        /// null-terminated name. Unlike TS and TI it stores no length field. The default name
        /// "TUElement" makes it 16 + 10 = 26 bytes.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] UTF8Name = Encoding.UTF8.GetBytes(this.IdentifiersNames + '\0');
                return (ushort)(16 + UTF8Name.Length);
            }
        }

        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            this.IdentifierTypeElement = bytes[offset];
            this.StartAddress = BitConverter.ToUInt16(bytes, offset + 1);
            this.ModbusCommand = bytes[offset + 3];
            this.ON_Value = BitConverter.ToUInt16(bytes, offset + 4);
            this.OFF_Value = BitConverter.ToUInt16(bytes, offset + 6);
            this.Duration = BitConverter.ToUInt32(bytes, offset + 8);
            this.SignalIdentifiers = BitConverter.ToUInt32(bytes, offset + 12);
            // With no stored length, the name's byte count comes from
            // ArrayHelper.CalculateStringLength at the name's start. The caller then steps past
            // this element by FullLength recomputed from the name read here.
            int stringLength = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset + 16);
            this.IdentifiersNames = Encoding.UTF8.GetString(bytes, offset + 16, stringLength);
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray()
        {
            byte[] UTF8Name = Encoding.UTF8.GetBytes(this.IdentifiersNames + '\0');
            byte[] Result = new byte[FullLength];
            Result[0] = this.IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(this.StartAddress), 0, Result, 1, 2);
            Result[3] = this.ModbusCommand;
            Array.Copy(BitConverter.GetBytes(this.ON_Value), 0, Result, 4, 2);
            Array.Copy(BitConverter.GetBytes(this.OFF_Value), 0, Result, 6, 2);
            Array.Copy(BitConverter.GetBytes(this.Duration), 0, Result, 8, 4);
            BitConverter.GetBytes(SignalIdentifiers).CopyTo(Result, 12);
            UTF8Name.CopyTo(Result, 16);
            return Result;
        }
    }
}
