/*
 * Reads and writes the set-point section. Its layout is a 7-byte header (4-byte version, 2-byte
 * count, one Nmax byte), that many fixed 35-byte SetPoint records, then NUL-separated UTF-8 names.
 * Settings.FromByteArray validates the sizes, decodes records with SetPoint.FromByteArray and
 * attaches names only when their number matches the count. ToByteArray writes the same layout from
 * SetPoints and derives the count from the collection. The static builders produce five sample set
 * points.
 */
using Configuration.Sections;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Fixed 35-byte record: Id at 0, IdGroup at 2, IsUsed at 4, ValueCount at 5, NumberUst at 6
    /// and UnitId at 10. After these come Multiplier, Devider, MinValue, MaxValue, Step and Value
    /// as 4-byte integers from 11 to 34. Name is not part of the record; it comes from the
    /// section's name block.
    /// </summary>
    public class SetPoint
    {
        public ushort Id { get; set; }     // Номер уставок.
        public ushort IdGroup { get; set; }  // Номер группы уставок.
        public byte IsUsed { get; set; }    // Флаг «уставка присутствует»
        public byte ValueCount { get; set; }   // Колличество значений.
        public uint NumberUst { get; set; } // Номер описателя уставок.
        public byte UnitId { get; set; }  // Id единицы измерения.
        public int Multiplier { get; set; }  // Множитель.
        public int Devider { get; set; }    // Делитель.
        public string Name { get; set; } = ""; // Длина и содержимое названия уставок определяется структурой данных в секции имен.
        public int MinValue { get; set; } // Минимальное значение уставки.
        public int MaxValue { get; set; } // Максимальное значение уставки.
        public int Step { get; set; }    // Шаг.
        public int Value { get; set; }    // Значение уставки.

        /// <summary>
        /// Reads without bounds checks, so the caller must guarantee 35 bytes from offset, or
        /// BitConverter throws. Multi-byte fields use the machine's byte order, as BitConverter
        /// does.
        /// </summary>
        public static SetPoint FromByteArray(byte[] bytes, int offset)
        {
            var setPoint = new SetPoint
                {
                    Id = BitConverter.ToUInt16(bytes, 0 + offset),
                    IdGroup = BitConverter.ToUInt16(bytes, 2 + offset),
                    IsUsed = bytes[4 + offset],
                    ValueCount = bytes[5 + offset],
                    NumberUst = BitConverter.ToUInt32(bytes, 6 + offset),
                    UnitId = bytes[10 + offset],
                    Multiplier = BitConverter.ToInt32(bytes, 11 + offset),
                    Devider = BitConverter.ToInt32(bytes, 15 + offset),
                    MinValue = BitConverter.ToInt32(bytes, 19 + offset),
                    MaxValue = BitConverter.ToInt32(bytes, 23 + offset),
                    Step = BitConverter.ToInt32(bytes, 27 + offset),
                    Value = BitConverter.ToInt32(bytes, 31 + offset)
                };
            return setPoint;
        }

        public byte[] ToByteArray(uint Version)
        {
            // Writes the same offsets that FromByteArray reads, so a record round-trips; Name is
            // left out.
            byte[] spBytes = new byte[35];
            Array.Copy(BitConverter.GetBytes(Id), 0, spBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(IdGroup), 0, spBytes, 2, 2);
            spBytes[4] = IsUsed;
            spBytes[5] = ValueCount;
            Array.Copy(BitConverter.GetBytes(NumberUst), 0, spBytes, 6, 4);
            spBytes[10] = UnitId;
            Array.Copy(BitConverter.GetBytes(Multiplier), 0, spBytes, 11, 4);
            Array.Copy(BitConverter.GetBytes(Devider), 0, spBytes, 15, 4);
            Array.Copy(BitConverter.GetBytes(MinValue), 0, spBytes, 19, 4);
            Array.Copy(BitConverter.GetBytes(MaxValue), 0, spBytes, 23, 4);
            Array.Copy(BitConverter.GetBytes(Step), 0, spBytes, 27, 4);
            Array.Copy(BitConverter.GetBytes(Value), 0, spBytes, 31, 4);
            return spBytes;
        }
    }
    public class Settings : IBodySection
    {
        public uint Version { get; set; } = 0x01;

        // Количество уставок в секции. Количество групп уставок указывается в считываемой структуре.
        public ushort Count => (ushort)SetPoints.Count(); //Проекция других данных

        public byte Nmax { get; set; } = 0x01;   // Длина ограничивающей записи 256 = 0x00 и 1 = 0x01

        public ObservableCollection<SetPoint> SetPoints { get; set; } // Массив конфигураций уставок.
        /// <summary>
        /// Header and record sizes. The version 1 branch in the constructors sets the same values,
        /// so they hold for every version.
        /// </summary>
        int MainSectionSize = 7;
        int SetPointSize = 35;

        public Settings(uint version)
        {
            Version = version;
            if (Version == 0x01)
            {
                MainSectionSize = 7;
                SetPointSize = 35;
            }
            SetPoints = new ObservableCollection<SetPoint>();
        }
        /// <summary>
        /// Performs the same initialization as Settings(uint).
        /// </summary>
        public Settings(byte address, uint version)
        {
            Version = version;
            if (Version == 0x01)
            {
                MainSectionSize = 7;
                SetPointSize = 35;
            }
            SetPoints = new ObservableCollection<SetPoint>();
        }
        // Преобразование байт в класс секции "Уставки" из конфигурационного файла.
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < 0 || offset > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            // A size of at least 7 guarantees that the header reads below stay inside bytes.
            if (size < MainSectionSize || size > bytes.Length - offset)
                return CfgResultCode.INVALID_SECTION_SIZE;
            // The count sits at bytes 4-5 of the header. Version is overwritten only after this
            // check, so a rejected section leaves Version unchanged.
            var count = BitConverter.ToUInt16(bytes, 0 + offset + 4);
            if ((long)count * SetPointSize > size - MainSectionSize)
                return CfgResultCode.INVALID_SECTION_SIZE;
            // Version is taken from the section bytes, replacing whatever the constructor set.
            Version = BitConverter.ToUInt32(bytes, offset);
            Nmax = bytes[0 + offset + 6];
            offset += MainSectionSize;  // Сдвигаем отступ на размер заголовочной секции.
            for (int i = 0; i < count; i++)
            {
                SetPoint sp = SetPoint.FromByteArray(bytes, offset);
                SetPoints.Add(sp);
                offset += SetPointSize;  // Сдвигаем отступ на размер секции.
            }
            // Example: two set points named "A" and "B" give size 7 + 70 + 4 = 81. Then nameSize =
            // 81 - 7 - 70 - 1 = 3, and "A\0B" splits into two names.
            int nameSize = size - MainSectionSize - SetPoints.Count * SetPointSize - 1; // отнимаем нуль терминатор в конце секции.
            if (nameSize > 0)
            {
                string[] names = Encoding.UTF8.GetString(bytes, offset, nameSize).Split('\0');
                // Names are applied only when the split count equals the record count. A name
                // containing a NUL, or a block with too few entries, leaves every Name at its
                // prior value.
                if (names != null && count == names.Length)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        SetPoints[i].Name = names[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }
        

        // Преобразование класса секции "Уставки" из конфигурационного файла в байты.
        public byte[] ToByteArray(uint version)
        {
            #region Названия
            // Each name is followed by a NUL. Empty names still produce a separator, so a blank
            // name keeps its position when read back.
            string allNames = string.Join("\0", from sp in this.SetPoints select sp.Name) + "\0";
            byte[] names = Encoding.UTF8.GetBytes(allNames);
            #endregion
            #region Настройки
            // Total length is the 7-byte header, plus 35 bytes per set point, plus the name block,
            // which matches the size FromByteArray checks.
            byte[] spBytes = new byte[MainSectionSize + SetPoints.Count * SetPointSize + names.Length];
            // The header holds the Version property rather than the version argument, followed by
            // the derived Count and then Nmax.
            Array.Copy(BitConverter.GetBytes(Version), 0, spBytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(Count), 0, spBytes, 4, 2);
            spBytes[6] = Nmax;
            int offset = MainSectionSize;

            foreach (SetPoint setPoint in SetPoints)
            {
                var setPointBytes = setPoint.ToByteArray(Version);
                // Each record advances the offset by its own length of 35 bytes.
                Array.Copy(setPointBytes, 0, spBytes, offset, setPointBytes.Length);
                offset += setPointBytes.Length;
            }
            #endregion
            Array.Copy(names, 0, spBytes, offset, names.Length);
            return spBytes;
        }


        /// <summary>
        /// Sample section with five set points, Ids 1, 2, 3, 5 and 15. The one with an empty name
        /// still round-trips as an empty entry between two separators.
        /// </summary>
        public static Settings GetDefaultConfig(uint version = 0x01)
        {
            Settings spCollection = new Settings(version);
            for (ushort i = 1; i <= 3; ++i)
                spCollection.SetPoints.Add(new SetPoint { Id = i, Name = $"Уставка {i}" });
            spCollection.SetPoints.Add(new SetPoint { Id = 5, Name = "" });
            spCollection.SetPoints.Add(new SetPoint { Id = 15, Name = "qwer" });
            return spCollection;
        }
        /// <summary>
        /// Uses the same five Ids as GetDefaultConfig with different names, built through the
        /// constructor that also takes an address.
        /// </summary>
        public static Settings GetDefaultConfigExt(byte address, uint version = 0x01)
        {
            Settings spCollection = new Settings( address, version);
            for (ushort i = 1; i <= 3; ++i)
                spCollection.SetPoints.Add(new SetPoint { Id = i, Name = $"Уставка доп {i}" });
            spCollection.SetPoints.Add(new SetPoint { Id = 5, Name = "Допдоп" });
            spCollection.SetPoints.Add(new SetPoint { Id = 15, Name = "опоп" });
            return spCollection;
        }
    }
}
