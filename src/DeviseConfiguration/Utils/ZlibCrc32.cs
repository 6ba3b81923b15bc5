/*
 * Computes the standard zlib CRC-32 of a byte range through the Ionic CRC32 class and returns it
 * as uint.
 */
using Ionic.Crc;
using Ionic.Zlib;

namespace DeviseConfiguration.Utils
{
    class ZlibCrc32
    {
        internal static uint Crc32Result(byte[] byteArray, int offset, int length)
        {
            CRC32 crc = new CRC32();

            crc.SlurpBlock(byteArray, offset, length);

            return (uint)crc.Crc32Result;
        }
    }
}
