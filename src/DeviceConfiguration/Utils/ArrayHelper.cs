using System;
using System.Text;

namespace DeviceConfiguration.Utils
{
    /// <summary>
    /// Cursor-style readers. Each call advances offset by the bytes it consumed, so successive
    /// calls read consecutive fields.
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Метод сдвига pointer для извлекаемого куска байт и возможно изменения поля куда идет чтение
        /// </summary>
        /// <param name="source">Исходный массив байт</param>
        /// <param name="offset">Указатель на смещение в массиве</param>
        /// <param name="size">Размер байт для копирования</param>
        /// <returns>Массив байт с размером структуры</returns>
        public static byte[] ReadBytes(byte[] source, ref int offset, int size)
        {
            byte[] bytes = new byte[size];
            Array.Copy(source, offset, bytes, 0, size);
            // offset moves only after the copy succeeds, so an out-of-range read throws and leaves
            // offset unchanged.
            offset += size;
            return bytes;
        }
        /// <summary>
        /// Метод сдвига pointer для вычитки одного байта
        /// </summary>
        /// <param name="source">Исходный массив байт</param>
        /// <param name="offset">Указатель на смещение в массиве</param>
        /// <returns></returns>
        public static byte ReadByte(byte[] source, ref int offset)
        {
            // Post-increment returns the byte at the old offset, then moves past it.
            var b = source[offset++];
            return b;
        }
        /// <summary>
        /// Метод сдвига pointer для вычитки 2 байт
        /// </summary>
        /// <param name="source">Исходный массив байт</param>
        /// <param name="offset">Указатель на смещение в массиве</param>
        /// <returns></returns>
        public static UInt16 ReadUInt16(byte[] source, ref int offset)
        {
            UInt16 value = BitConverter.ToUInt16(source, offset);
            // Advances only if the read did not throw.
            offset += 2;
            return value;
        }
        /// <summary>
        /// Метод сдвига pointer для вычитки 4 байт
        /// </summary>
        /// <param name="source">Исходный массив байт</param>
        /// <param name="offset">Указатель на смещение в массиве</param>
        /// <returns></returns>
        public static UInt32 ReadUInt32(byte[] source, ref int offset)
        {
            UInt32 value = BitConverter.ToUInt32(source, offset);
            offset += 4;
            return value;
        }

        /// <summary>
        /// Перевод массива char в строку с обрезанием символов '\0'
        /// </summary>
        /// <param name="byteArray">Массив char</param>
        /// <returns>Возвращаемая строка</returns>
        public static string GetStringFromArray(byte[] byteArray)
        {
            if (byteArray != null)
            {
                // Returns an empty string when there is no NUL, even if the array holds text. A
                // null array also gives an empty string.
                int index = Array.IndexOf(byteArray, (byte)0x00);
                if (index >= 0)
                {
                    byte[] stringBytes = new byte[index];
                    Array.Copy(byteArray, stringBytes, index);
                    return Encoding.UTF8.GetString(stringBytes);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Метод подсчета до '\0'
        /// </summary>
        /// <param name="data">Исходный массив байт</param>
        /// <param name="offset">Смещение начала подсчета</param>
        /// <returns>Количество байт до '\0'</returns>
        public static int CalculateStringLength(byte[] data, int offset)
        {
            int stringLength = 0;
            // A NUL must exist at or after offset, or indexing runs past the end and throws. The
            // returned count excludes the NUL.
            while (data[offset + stringLength] != 0x00)
            {
                stringLength++;
            }

            return stringLength;
        }
    }
}
