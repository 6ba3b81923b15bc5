/*
 * Computes a CRC-32 MSB-first with a polynomial given at construction, using a 256-entry table
 * built once per instance. Input is consumed in 4-byte groups, and each group is fed from its last
 * byte to its first, as if read as a little-endian word and shifted out from the top; a short tail
 * is treated as a group padded with zero bytes at its end. The register starts at all ones and is
 * returned with no final inversion.
 */
namespace DeviseConfiguration.Utils
{
    class Crc32
    {
        readonly uint[] CrcTable = new uint[256];

        public Crc32(uint polynomial)
        {
            GenerateCrc32Table(polynomial);
        }

        /// <summary>
        /// 0x04C11DB7 is the standard CRC-32 polynomial in non-reflected form.
        /// </summary>
        public static Crc32 CreateSTM32()
        {
            return new Crc32(0x04C11DB7);
        }

        // Общий метод расчета табл. СRC
        private void GenerateCrc32Table(uint polynomial)
        {
            for (int divident = 0; divident < 256; ++divident)
            {
                // Each entry is the register after the index byte, placed in the top 8 bits, goes
                // through 8 shift-and-divide steps.
                uint curByte = (uint)(divident << 24);
                for (byte bit = 0; bit < 8; ++bit)
                {
                    if ((curByte & 0x80000000) != 0)
                    {
                        curByte = (polynomial ^ (curByte << 1));
                    }
                    else
                    {
                        curByte <<= 1;
                    }
                }
                CrcTable[divident] = curByte & 0xFFFFFFFF;
            }
        }

        public uint CalkCrc32(byte[] byteArray, int offset, int length)
        {
            uint CRC = 0xFFFFFFFF; /* init remainder */

            /* for each word */
            int p = offset;
            while (length >= 4)
            {
                // Packed big-endian, so the low byte of w is byteArray[p + 3], and the four steps
                // below feed p + 3, p + 2, p + 1 and p in that order.
                uint w = ((uint)byteArray[p] << 24) |
                         ((uint)byteArray[p + 1] << 16) |
                         ((uint)byteArray[p + 2] << 8) |
                         ((uint)byteArray[p + 3]);

                /* for each byte */
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)w)];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 8))];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 16))];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 24))];

                p += 4;
                length -= 4;
            }

            /* last bytes handling */
            if (length > 0)
            {
                /* pack last bytes into a 32-bit integer */
                uint w = 0;
                for (int i = 0; i < length; i++)
                {
                    // e.g. with 2 bytes left, w holds them in its top two bytes and the rest is
                    // zero, so the four steps feed 0, 0, then p + 1, then p.
                    w |= (uint)byteArray[p + i] << (24 - i * 8);
                }
                /* mask unused bytes */
                if (length == 1) w &= 0xFF000000;
                else if (length == 2) w &= 0xFFFF0000;
                else if (length == 3) w &= 0xFFFFFF00;

                /* word handling */
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)w)];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 8))];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 16))];
                CRC = ((CRC << 8) & 0xFFFFFFFF) ^ CrcTable[255 & ((int)(CRC >> 24) ^ (int)(w >> 24))];
            }

            return CRC;
        }
    }
}
