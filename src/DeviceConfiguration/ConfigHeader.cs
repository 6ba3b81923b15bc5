using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;

namespace DeviceConfiguration
{
    /// <summary>
    /// The header is 0xE6 (230) bytes. Signature takes 16 bytes at 0, Version 4 at 16, timestamp 8
    /// at 20, and OffsetOfFirstSection 2 at 28. NameProgram takes 100 at 30 and ProjectName 100 at
    /// 130, and 130 + 100 = 230. Numbers use BitConverter byte order.
    /// </summary>
    public class ConfigHeader : INotifyPropertyChanged
    {
        //// Для описания размерностей и назначения полей см. ErgaV3.Types.CRTypes.h

        private string SignatureFileCfg;
        /// <summary>
        /// A parsed file's version must appear in this list. Newly constructed headers use the
        /// first entry.
        /// </summary>
        private static readonly uint[] SupportedVersions = { 1 };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Заголовок конфигурации устройства: подпись файла строится из номера устройства
        /// </summary>
        /// <param name="device">Номер устройства</param>
        public ConfigHeader(int device)
        {
            // Parsing accepts only this exact signature, so a header built for device 33 rejects a
            // "Cfg34" file.
            SignatureFileCfg = "Cfg" + device;
            Signature = SignatureFileCfg;
            Version = SupportedVersions[0];
            // The default offset equals the header size, so sections begin right after the header.
            OffsetOfFirstSection = 0xE6;
            NameProgram = string.Empty;
            ProjectName = string.Empty;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null)
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;

            var args = new PropertyChangedEventArgs(PropertyName);
            // Subscribers owned by a DispatcherObject are invoked synchronously on that object's
            // dispatcher. All others run on the calling thread.
            foreach (var @delegate in handler.GetInvocationList())
            {
                var dispatcherObject = @delegate.Target as DispatcherObject;

                if (dispatcherObject != null)
                    dispatcherObject.Dispatcher.Invoke(@delegate, this, args);
                else
                    @delegate.DynamicInvoke(this, args);
            }
        }

        /// <summary>
        /// Returns false and raises no notification when the new value equals the current one.
        /// </summary>
        protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] String PropertyName = null)
        {
            if (object.Equals(field, value))
                return false;

            field = value;

            OnPropertyChanged(PropertyName);

            return true;
        }

        /// <summary>
        /// Подпись файла.
        /// В RAM и CF-карты хранится всегда только один вариант прошивки/конфигурации для каждого вида (STD, EMG и т.д.)
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// Версия формата конфигурации. При изменении структуры конфигурации нужно менять версию
        /// </summary>
        public uint Version { get; set; }
        
        private ulong timestamp;
        /// <summary>
        /// Дата/время генерации конфигурации. Может использоваться для определения наиболее свежей версии.
        /// </summary>
        public DateTime Timestamp { get { return DateTimeOffset.FromUnixTimeSeconds((Int64)timestamp).UtcDateTime; }
            // Stored as whole seconds since 1970-01-01, with DateTime.Kind ignored and fractions
            // truncated. For example, 1970-01-01 00:01:30.9 is stored as 90.
            set { ulong val = (ulong)(value - new DateTime(1970, 1, 1)).TotalSeconds;
                Set(ref timestamp, val);
            }
        }

        /// <summary>
        /// Смещение от начала структуры (т.е. от начала этого файла) до первого элемента с конфигурацией конкретного
        /// компонента (алгоритм пользователя, коммуникации и т.д.)
        /// </summary>
        public ushort OffsetOfFirstSection { get; set; }

        /// <summary>
        /// основная задача из совокупности: проект, настройки ПО, исходный файл прошивки, сам код.
        /// </summary>
        public string NameProgram { get; set; }

        private string projectName;
        public string ProjectName
        {
            get
            {
                return projectName;
            }
            set
            {
                Set(ref projectName, value);
            }
        }

        /// <summary>
        /// Метод деериализации заголовка конфигурации
        /// </summary>
        /// <param name="bytes">Массив байт заголовка конфигурации</param>
        /// <returns>Код возврата операции</returns>
        public CfgResultCode FromByteArray(byte[] bytes)
        {
            // The array must hold the full 230-byte header before any field is read.
            if (bytes == null || bytes.Length < 0x00E6)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            // Signature is assigned before the check, so after a mismatch it holds the file's
            // value. The NUL padding of the fixed field is trimmed.
            Signature = Encoding.UTF8.GetString(bytes, 0, 16).Trim('\0');
            if (!Signature.Equals(SignatureFileCfg))
            {
                return CfgResultCode.INVALID_FILE_SIGNATURE;
            }
            Version = BitConverter.ToUInt32(bytes, 16);
            if (!SupportedVersions.Contains(Version))
            {
                return CfgResultCode.UNSUPPORTED_FILE_STRUCTURE;
            }
            // This writes the backing field directly, bypassing Set, so the change notification is
            // raised explicitly.
            timestamp = BitConverter.ToUInt64(bytes, 20);
            OnPropertyChanged("Timestamp");
            // This value is not checked against the header size or the data length.
            OffsetOfFirstSection = BitConverter.ToUInt16(bytes, 28);
            NameProgram = Encoding.UTF8.GetString(bytes, 30, 100).Trim('\0');
            ProjectName = Encoding.UTF8.GetString(bytes, 130, 100).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Метод сериализации заголовка конфигурации в массив байт
        /// </summary>
        /// <returns>Массив байт заголовка конфигурации</returns>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[0xE6];
            byte[] buffer = Encoding.UTF8.GetBytes(Signature);
            // Longer strings are cut at the byte limit, which can split a multi-byte UTF-8
            // character. Shorter strings are left zero-padded by the fresh array.
            Array.Copy(buffer, 0, data, 0, Math.Min(buffer.Length, 16));
            Array.Copy(BitConverter.GetBytes(Version), 0, data, 16, 4);
            // Serializing overwrites Timestamp with the current time and raises its change
            // notification.
            Timestamp = DateTime.UtcNow;
            Array.Copy(BitConverter.GetBytes(timestamp), 0, data, 20, 8);
            Array.Copy(BitConverter.GetBytes(OffsetOfFirstSection), 0, data, 28, 2);
            buffer = Encoding.UTF8.GetBytes(NameProgram);
            Array.Copy(buffer, 0, data, 30, Math.Min(buffer.Length, 100));
            buffer = Encoding.UTF8.GetBytes(ProjectName);
            Array.Copy(buffer, 0, data, 130, Math.Min(buffer.Length, 100));
            return data;
        }
    }
}
