/*
 * Encodes and decodes a Modbus server section: a parameter header with the server number, a name
 * and counts of TS, TI and TU entries, followed by that many fixed 10-byte memory-map entries.
 * Parsing sorts entries into three lists by their type byte. Writing first refreshes the header
 * counts from the list sizes, then emits TS, TI and TU entries in that order, so entries read in
 * mixed order come back grouped. GetDefaultConfig and GetDefaultConfigExt build the default header
 * and twelve blank entries, four of each type.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using DeviceConfiguration;
using DeviceConfiguration.Sections;

namespace Configuration.Sections
{
    /* Список серверов Модбас -- ModbusServer */
    public class ModbusSvr : IBodySection
    {
        /// <summary> Список настрок сервера Модбас (MBSrvParaEx)  </summary>
        public ModbusParam ModbusParam { get; set; }

        /// <summary> Список карт памяти </summary>
        public CardData CardData { get; set; }
        /// <summary> Версия формата </summary>
        public uint Version { get; set; } = 1;

        public ModbusSvr(UInt32 version)
        {
            Version = version;
        }

        public ModbusSvr(UInt32 address, UInt32 version)
        {
            Version = version;
        }

        /// <summary> Разбор секции конфигурации Modbus сервера (ModbusSrv)</summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            this.ModbusParam = ModbusParam.FromByteArray(bytes, offset);//список настроек сервера Mодбас

            // The step uses FullLength recomputed from the parsed name, which matches the stored
            // length when the name re-encodes to the same bytes.
            offset += ModbusParam.FullLength;//расчет значения смещения для начала данных о карте памяти
            // The three counts are summed because entries are read as one run and sorted by their
            // own type byte, not by these counts.
            int count = this.ModbusParam.TSCount + this.ModbusParam.TICount + this.ModbusParam.TUCount;
            this.CardData = CardData.FromByteArray(bytes, offset, count);//заполнение объекта CardData данынми из ModbusParam
            return CfgResultCode.SUCCESS;
        }

        /// <summary> Запись секции в конфигурационный файл </summary>
        public byte[] ToByteArray(uint version)
        {
            // Counts are refreshed from the lists before anything is measured or written, so the
            // header matches the entries that follow.
            this.ModbusParam.TSCount = (ushort)CardData.TSList.Count;
            this.ModbusParam.TICount = (ushort)CardData.TIList.Count;
            this.ModbusParam.TUCount = (ushort)CardData.TUList.Count;
            // Example: the default config has four of each type and the name "ModbusServer",
            // giving 37 + 12 × 10 = 157 bytes.
            int Length = this.ModbusParam.FullLength + (this.ModbusParam.TSCount
                + this.ModbusParam.TICount + this.ModbusParam.TUCount) * 10;
            byte[] Result = new byte[Length];
            int offset = 0;
            Array.Copy(ModbusParam.ToByteArray(1), 0, Result, offset, ModbusParam.FullLength);
            offset += ModbusParam.FullLength;
            // CardData.ToByteArray returns count × 10 bytes, which exactly fills the rest of the
            // array after the header.
            Array.Copy(CardData.ToByteArray(1), 0, Result, offset, Length - ModbusParam.FullLength);

            return Result;
        }

        /// <summary> Начальные установки для нового конфигурационного файла </summary>
        public static ModbusSvr GetDefaultConfig(UInt32 version = 1)
        {
            // Создаем объект верху
            ModbusSvr Result = new ModbusSvr(version)
            {
                ModbusParam = ModbusParam.GetDefaultConfig(version),
                CardData = CardData.GetDefaultConfig(version)
            };

            return Result;
        }
        /// <summary> Начальные установки для нового конфигурационного файла </summary>
        public static ModbusSvr GetDefaultConfigExt(byte address, UInt32 version = 1)
        {
            // Создаем объект верху
            ModbusSvr Result = new ModbusSvr(address, version)
            {
                ModbusParam = ModbusParam.GetDefaultConfig(version),
                CardData = CardData.GetDefaultConfig(version)
            };
            // ServerNumber is set after the initializer because ModbusParam.GetDefaultConfig
            // leaves it at zero. The address given to the constructor is not stored.
            Result.ModbusParam.ServerNumber = address;

            return Result;
        }

    }

    /// <summary>
    /// Fixed 10-byte memory-map entry: byte 0 type (1 TS, 2 TI, 3 TU), 1-2 start address, 3 command
    /// code, 4 encoding code, 5 activity flag, 6-9 signal identifier. ToByteArray writes the same
    /// layout that FromByteArray reads.
    /// </summary>
    public class CardDataElement
    {
        /// <summary> Тип данных (информация, команда, парам)</summary>
        public byte ElementTypeIdentifier { get; set; }
        /// <summary> Адрес в памяти ведомого</summary>
        public ushort ModbusStartAddress { get; set; }
        /// <summary> Код группы регистра (свойство("Карта для")) </summary>
        public byte ModbusCommandCode { get; set; }
        /// <summary> Код длины, Формат данных</summary>
        public byte DataEncodingTypeCode { get; set; }
        ///<summary> Признак активности</summary>
        public byte ActivityIndicator { get; set; }
        public uint UniqueSignalIdentifier { get; set; }

        public static CardDataElement FromByteArray(byte[] bytes, int offset)
        {
            return new CardDataElement()
            {
                ElementTypeIdentifier = bytes[offset],
                ModbusStartAddress = BitConverter.ToUInt16(bytes, offset + 1),
                ModbusCommandCode = bytes[offset + 3],
                DataEncodingTypeCode = bytes[offset + 4],
                ActivityIndicator = bytes[offset + 5],
                UniqueSignalIdentifier = BitConverter.ToUInt32(bytes, offset + 6)
            };
        }

        public byte[] ToByteArray(uint Version)
        {
            byte[] result = new byte[10];
            result[0] = ElementTypeIdentifier;
            Array.Copy(BitConverter.GetBytes(ModbusStartAddress), 0, result, 1, 2);
            result[3] = ModbusCommandCode;
            result[4] = DataEncodingTypeCode;
            result[5] = ActivityIndicator;
            Array.Copy(BitConverter.GetBytes(UniqueSignalIdentifier), 0, result, 6, 4);
            return result;

        }

        /// <summary>
        /// Only the type byte is set, and every other field stays zero.
        /// </summary>
        public static CardDataElement GetDefaultConfig(byte ElementTypeIdentifier)
        {
            // Создаем объект верху
            CardDataElement Result = new CardDataElement()
            {
                ElementTypeIdentifier = ElementTypeIdentifier
            };

            return Result;
        }
    }
    /// <summary>
    /// Header layout: bytes 0-3 signature, 4-5 block length, 6 server number, 7-8, 9-10 and 11-12
    /// the TS, TI and TU counts, then the null-terminated UTF-8 name from byte 13.
    /// </summary>
    public class ModbusParam
    {
        /// <summary> размерраздела</summary>
        public ushort FullLength => (UInt16)(24 +
            System.Text.Encoding.UTF8.GetBytes(ServerName + '\0').Length);
        public string Signature { get; set; } = "MbSv";
        /// <summary> Номер сервера</summary>
        public byte ServerNumber { get; set; }
        /// <summary> Количество переменных ТИ, ТС, ТУ  </summary>
        public ushort TSCount { get; set; } = 4;
        public ushort TICount { get; set; } = 4;
        public ushort TUCount { get; set; } = 4;
        public string ServerName { get; set; } = "ModbusServer";
        public static ModbusParam FromByteArray(byte[] bytes, int offset)
        {
            var mbParam = new ModbusParam()
            {
                Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4),
                ServerNumber = bytes[offset + 6],
                TSCount = BitConverter.ToUInt16(bytes, offset + 7),
                TICount = BitConverter.ToUInt16(bytes, offset + 9),
                TUCount = BitConverter.ToUInt16(bytes, offset + 11)
            };
            // FullLength counts 24 fixed bytes although the fields end at byte 13, so 11 zero
            // bytes follow the name's terminator. The name read here spans byte 13 to the stored
            // length, and the trim removes both the terminator and that padding. Example:
            // "ModbusServer" is 12 bytes, so the length is 24 + 13 = 37 and bytes 26-36 are zero.
            int mbServerNameLength = BitConverter.ToUInt16(bytes, 4 + offset);
            mbParam.ServerName = Encoding.UTF8.GetString(bytes, 13 + offset, mbServerNameLength - 13).Trim('\0');

            return mbParam;
        }
        public byte[] ToByteArray(uint Version)
        {
            byte[] UTF8Name = Encoding.UTF8.GetBytes(ServerName + '\0');
            byte[] result = new byte[this.FullLength];
            // Only the first 4 encoded signature bytes are written, so Signature must encode to at
            // least 4 bytes.
            Array.Copy(Encoding.UTF8.GetBytes(this.Signature), 0, result, 0, 4);
            Array.Copy(BitConverter.GetBytes(this.FullLength), 0, result, 4, 2);
            result[6] = this.ServerNumber;
            Array.Copy(BitConverter.GetBytes(this.TSCount), 0, result, 7, 2);
            Array.Copy(BitConverter.GetBytes(this.TICount), 0, result, 9, 2);
            Array.Copy(BitConverter.GetBytes(this.TUCount), 0, result, 11, 2);
            Array.Copy(UTF8Name, 0, result, 13, UTF8Name.Length);

            return result;
        }

        /// <summary>
        /// The empty initializer keeps the property defaults: counts of 4 each, the name
        /// "ModbusServer" and server number 0.
        /// </summary>
        public static ModbusParam GetDefaultConfig(UInt32 Version = 1)
        {
            ModbusParam Result = new ModbusParam
            {
            };

            return Result;
        }

    }
    /// <summary>
    /// Keeps the server's memory-map entries in three lists by type. The lists are null on a plain
    /// new CardData, so they must be assigned before ToByteArray is called; FromByteArray and
    /// GetDefaultConfig both assign them.
    /// </summary>
    public class CardData
    {
        public ObservableCollection<CardDataElement> TSList { get; set; }
        public ObservableCollection<CardDataElement> TIList { get; set; }
        public ObservableCollection<CardDataElement> TUList { get; set; }
        public int CardElementCount { get; set; }

        public static CardData FromByteArray(byte[] bytes, int offset, int countElements)
        {
            var CData = new CardData();

            CData.TSList = new ObservableCollection<CardDataElement>();
            CData.TIList = new ObservableCollection<CardDataElement>();
            CData.TUList = new ObservableCollection<CardDataElement>();

            for (int j = 0; j < countElements; j++)
            {
                // Entries sit a fixed 10 bytes apart, so the j-th starts at offset + j × 10. An
                // entry whose type byte is not 1, 2 or 3 is dropped but still takes up its 10
                // bytes.
                var cardElement = CardDataElement.FromByteArray(bytes, offset + j * 10);

                switch (cardElement.ElementTypeIdentifier)
                {
                    case 0x01:
                        CData.TSList.Add(cardElement);
                        break;

                    case 0x02:
                        CData.TIList.Add(cardElement);
                        break;

                    case 0x03:
                        CData.TUList.Add(cardElement);
                        break;
                }
            }

            return CData;
        }

        public byte[] ToByteArray(uint Version)
        {
            
            // The array holds 10 bytes per listed entry, and entries are written TS first, then
            // TI, then TU.
            byte[] result = new byte[(TSList.Count + TIList.Count + TUList.Count) * 10];
            //категории по возр, текущ в нов массив,
            ObservableCollection<CardDataElement> cardData = new ObservableCollection<CardDataElement>(TSList.Concat(TIList).Concat(TUList).ToList());
            //запись элументов в новый массив
            int offset = 0;
            foreach (CardDataElement element in cardData)
            {
                // An entry is routed by its own type byte, not by the list it sits in. One whose
                // byte is not 1, 2 or 3 is skipped without advancing, so its slot stays zero at
                // the end of the array.
                switch (element.ElementTypeIdentifier)
                {
                    case 0x01:
                        Array.Copy(element.ToByteArray(1), 0, result, offset, 10);
                        offset += 10;
                        break;
                    case 0x02:
                        Array.Copy(element.ToByteArray(1), 0, result, offset, 10);
                        offset += 10;
                        break;
                    case 0x03:
                        Array.Copy(element.ToByteArray(1), 0, result, offset, 10);
                        offset += 10;
                        break;
                }
            }
            return result;

        }

        public static CardData GetDefaultConfig(uint version = 1)
        {

            CardData Result = new CardData
            {
                TSList = new ObservableCollection<CardDataElement>(),
                TIList = new ObservableCollection<CardDataElement>(),
                TUList = new ObservableCollection<CardDataElement>()
            };
            // Twelve entries are spread round-robin by i % 3, giving four of each, which matches
            // ModbusParam's default counts of 4.
            for(int i=0;i<12; i++)
            {
                switch (i%3)
                {
                    case 0:
                        Result.TSList.Add(CardDataElement.GetDefaultConfig(0x01));
                        break;
                    case 1:
                        Result.TIList.Add(CardDataElement.GetDefaultConfig(0x02));
                        break;
                    case 2:
                        Result.TUList.Add(CardDataElement.GetDefaultConfig(0x03));
                        break;
                }
            }
            return Result;
        }

    }
}
