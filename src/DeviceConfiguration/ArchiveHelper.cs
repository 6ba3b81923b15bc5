/*
 * Converts a byte array to and from one of three stored forms chosen by the nested
 * CompressionType: a zip archive holding a single entry, a GZip stream, or the bytes unchanged.
 * CompressData and UncompressData mirror each other and share no state, so data compressed with
 * one type must be read back with the same type. Errors during compression reach the caller.
 * Decompression catches every exception and returns null instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DeviceConfiguration
{
    public class ArchiveHelper
    {
        /// <summary>
        /// 压缩方法
        /// </summary>
        /// <param name="sourceData">源数据</param>
        /// <param name="compressionType">压缩方式</param>
        /// <returns></returns>
        public static byte[] CompressData(byte[] sourceData, CompressionType compressionType)
        {
            byte[] result = null;
            switch (compressionType)
            {
                case CompressionType.ZLIB:
                    using (MemoryStream compressedStream = new MemoryStream())
                    {
                        // leaveOpen is true so the MemoryStream outlives the archive. The archive
                        // writes its central directory only when it is disposed, so ToArray has to
                        // follow this using block or the result would be an incomplete archive.
                        using (ZipArchive zipArchive = new ZipArchive(compressedStream, ZipArchiveMode.Create, true))
                        {
                            // The entry is always named FLDiagram. UncompressData ignores the name
                            // and reads whichever entry comes first.
                            var zipEntry = zipArchive.CreateEntry("FLDiagram", CompressionLevel.Optimal);
                            using (Stream zipStream = zipEntry.Open())
                            {
                                zipStream.Write(sourceData, 0, sourceData.Length);
                            }
                        }
                        result = compressedStream.ToArray();
                    }
                    break;
                case CompressionType.GZIP:
                    using (MemoryStream compressedStream = new MemoryStream())
                    {
                        // GZipStream writes its final block and footer on dispose and also closes
                        // compressedStream. ToArray still works on a closed MemoryStream, which is
                        // why it follows this block.
                        using (GZipStream gZipStream = new GZipStream(compressedStream, CompressionLevel.Optimal))
                        {
                            gZipStream.Write(sourceData, 0, sourceData.Length);
                        }
                        result = compressedStream.ToArray();
                    }
                    break;
                case CompressionType.NoCompression:
                    // Returns the caller's own array, not a copy, so later changes to either are
                    // seen through both.
                    result = sourceData;
                    break;
                default:
                    throw new Exception("Unknown compression type!");
            }


            return result;
        }

        /// <summary>
        /// 解压缩方法
        /// </summary>
        /// <param name="sourceData">源数据</param>
        /// <param name="compressionType">压缩方式</param>
        /// <returns></returns>
        public static byte[] UncompressData(byte[] sourceData, CompressionType compressionType)
        {
            byte[] result = null;
            // Any exception in here is swallowed and the method returns null. That covers
            // malformed input, a null sourceData for the compressed types and the unknown-type
            // throw below. A null input with NoCompression also yields null.
            try
            {
                switch (compressionType)
                {
                    case CompressionType.ZLIB:
                        using (MemoryStream compressedStream = new MemoryStream(sourceData))
                        {
                            using (ZipArchive zipArchive = new ZipArchive(compressedStream))
                            {
                                // Only the first entry is read. An archive with no entries leaves
                                // result null.
                                ZipArchiveEntry zipEntry = zipArchive.Entries.FirstOrDefault();
                                if (zipEntry != null)
                                {
                                    using (Stream zipStream = zipEntry.Open())
                                    using (MemoryStream decompressedStream = new MemoryStream())
                                    {
                                        zipStream.CopyTo(decompressedStream);
                                        result = decompressedStream.ToArray();
                                    }
                                }
                            }
                        }
                        break;
                    case CompressionType.GZIP:
                        using (MemoryStream compressedStream = new MemoryStream(sourceData))
                        {
                            using (GZipStream gZipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                            {
                                using (MemoryStream decompressedStream = new MemoryStream())
                                {
                                    gZipStream.CopyTo(decompressedStream);
                                    result = decompressedStream.ToArray();
                                }
                            }
                        }
                        break;
                    case CompressionType.NoCompression:
                        result = sourceData;
                        break;
                    default:
                        throw new Exception("Unknown compression type!");
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return result;
        }

        /// <summary>
        /// Members take the implicit values 0, 1 and 2 in declaration order, so reordering or
        /// inserting members changes their numeric values.
        /// </summary>
        public enum CompressionType
        {
			NoCompression,
			ZLIB,
            GZIP
        }
    }
}
