using System;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace DeviceConfiguration
{
    /// <summary>
    /// In-memory image of a configuration file: a fixed header followed by sections stored back to
    /// back.
    /// </summary>
    public class Config
    {
        public const uint UID_NOT_BINDED = 0xFFFFFFFF;

        public ConfigHeader Header { get; set; }
        public ObservableCollection<BaseSection> Sections { get; set; }

        public Config(int device)
        {
            Header = new ConfigHeader(device);
            Sections = new ObservableCollection<BaseSection>();
        }

        /// <summary>
        /// Имя секции информации об устройстве
        /// </summary>
        public const string NameOfDevInfoSection = "DevInfo";
        /// <summary>
        /// Имя секции программной модели
        /// </summary>
        public const string NameOfAlgorithmDiagramSection = "FLDiagram";
        /// <summary>
        /// Имя секции с файлом байт-кода
        /// </summary>
        public const string NameOfAlgorithmBytecodeSection = "FLByteCode";
        /// <summary>
        /// Префикс имени секции расширения информации об устройстве
        /// </summary>
        public const string PrefixOfDevInfoExtSection = "DevInfoExt";
        /// <summary>
        /// Префикс имени секции расширения цифровых дискретных входов
        /// </summary>
        public const string PrefixOfDInpExtSection = "DInpExt";
        /// <summary>
        /// Префикс имени секции расширения цифровых дискретных выходов
        /// </summary>
        public const string PrefixOfDOutExtSection = "DOutExt";
        /// <summary>
        /// Префикс имени секции расширения аналоговых дискретных входов
        /// </summary>
        public const string PrefixOfAInpExtSection = "AInpExt";
        /// <summary>
        /// Префикс имени секции расширения аналоговых дискретных выходов
        /// </summary>
        public const string PrefixOfAOutExtSection = "AOutExt";
        /// <summary>
        /// Префикс имени секции расширения транзитных входов
        /// </summary>
        public const string PrefixOfTInpExtSection = "TInpExt";
        /// <summary>
        /// Префикс имени секции расширения транзитных выходов
        /// </summary>
        public const string PrefixOfTOutExtSection = "TOutExt";
        /// <summary>
        /// Префикс имени секции расширения ФММ Адресов
        /// В названии должен быть порядковый номер устройства, для которого расширение, например "Fmm1"
        /// </summary>
        public const string NameOfFmmSection = "Fmm";
        /// <summary>
        /// Метод десериализации массива байт конфигурации
        /// </summary>
        /// <param name="data">Массив байт конфигурации</param>
        /// <returns>Код выполнения операции</returns>
        public CfgResultCode ParseConfig(byte[] data)
        {
            // Sections is cleared even when the header fails to parse, so a failed parse never
            // leaves the previous sections in place.
            CfgResultCode result = Header.FromByteArray(data);
            Sections.Clear();
            if (result == CfgResultCode.SUCCESS)
            {
                // The first section starts at the offset stored in the header, which need not
                // equal the header size.
                int offset = Header.OffsetOfFirstSection;
                // The loop stops at the first section that fails. Sections parsed before it stay
                // in Sections, and the failing code is returned.
                while (offset < data.Length && (result == CfgResultCode.SUCCESS))
                {
                    BaseSection section = new BaseSection();
                    result = section.FromByteArray(Header.Version, data, offset);
                    if (result == CfgResultCode.SUCCESS)
                    {
                        Sections.Add(section);
                        // Each accepted section must advance offset by a nonzero SectionLength, or
                        // the loop would not progress.
                        offset += (int)section.Header.SectionLength;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Метод сериализации в массив байт
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            // Header.ToByteArray stamps Timestamp with the current UTC time, so two serializations
            // of the same data differ in the header.
            byte[] data = Header.ToByteArray();
            foreach (BaseSection section in Sections)
            {
                // Sections whose body serializes to null are left out of the output entirely.
                byte[] body = section.GetByteArray(Header.Version);
                if (body != null)
                {
                    data = data.Concat(body).ToArray();
                }
            }
            return data;
        }

        /// <summary>
        /// Метод генерации заглушки заполнения секций
        /// </summary>
        public static Config GenerateTestConfig()
        {
            // Device 33 gives the file signature "Cfg33".
            Config config = new Config(33);
            BaseSection section = new BaseSection(NameOfDevInfoSection);
            section.Body = DevInfo.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Settings");
            section.Body = Settings.GetDefaultConfig(1);
            config.Sections.Add(section);


            section = new BaseSection("SerialLines");
            section.Body = SerialLines.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Ethernet");
            section.Body = Ethernet.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("ModbusSvr");
            section.Body = ModbusSvr.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("ModbusCli");
            section.Body = ModbusCli.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Iec104Svr");
            section.Body = Iec104Svr.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Iec101Svr");
            section.Body = Iec101Svr.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Iec101Cli");
            section.Body = Iec101Cli.GetDefaultConfig();
            config.Sections.Add(section);

            section = new BaseSection("Iec61850Cid");
            section.Body = Iec61850Cid.GetDefaultConfig();
            // The Iec61850Cid section is added only when a default body exists.
            if (section.Body != null)
            {
                config.Sections.Add(section);
            }
            
            // Extension section names are a prefix plus an ordinal, here 1, as in "DevInfoExt1".
            section = new BaseSection("DevInfoExt1");
            section.Body = DevInfoExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("SettingsExt1");
            section.Body = Settings.GetDefaultConfigExt(1);
            config.Sections.Add(section);

            section = new BaseSection("DInpExt1");
            section.Body = DInpExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("DOutExt1");
            section.Body = DOutExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("AInpExt1");
            section.Body = AInpExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("AOutExt1");
            section.Body = AOutExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("SerialLines1");
            section.Body = SerialLinesExt.GetDefaultConfig(1);
            config.Sections.Add(section);

            return config;
        }

        /// <summary>
        /// Метод получения имени секции для секции программных схем
        /// </summary>
        /// <param name="moduleAddress">Адрес устройства</param>
        /// <returns>Имя секции программных схем</returns>
        public static string GetNameOfAlgorithmDiagramSection(int moduleAddress)
        {
            // For example, address 2 gives "FLDiagram2", while any negative address gives plain
            // "FLDiagram".
            if (moduleAddress >= 0)
            {
                return NameOfAlgorithmDiagramSection + moduleAddress;
            }
            return NameOfAlgorithmDiagramSection;
        }

        /// <summary>
        /// Метод получения имени секции для секции байт-кода
        /// </summary>
        /// <param name="moduleAddress">Адрес устройства</param>
        /// <returns>Имя секции байт-кода</returns>
        public static string GetNameOfAlgorithmBytecodeSection(int moduleAddress)
        {
            // For example, address 0 gives "FLByteCode0", while any negative address gives plain
            // "FLByteCode".
            if (moduleAddress >= 0)
            {
                return NameOfAlgorithmBytecodeSection + moduleAddress;
            }
            return NameOfAlgorithmBytecodeSection;
        }

        /// <summary>
        /// Uses an exact, case-sensitive name comparison and returns the first match, or null when
        /// no section matches.
        /// </summary>
        public BaseSection GetSection(string name)
        {
            return Sections.FirstOrDefault(section => section.Header.SectionName == name);
        }
    }
}
