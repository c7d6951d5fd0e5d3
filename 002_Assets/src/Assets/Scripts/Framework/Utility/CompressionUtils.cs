/*
 * Compresses and decompresses byte arrays in the zlib format with Ionic.Zlib, with UTF-8 string
 * wrappers on each side. Compression writes through a ZlibStream at best compression into a memory
 * stream. Decompression pushes the compressed bytes in 1024-byte chunks through a decompressing
 * ZlibStream into an output memory stream. Every stream is disposed in finally blocks, and
 * exceptions are passed on to the caller.
 */
using Ionic.Zlib;
using System;
using System.IO;
using System.Text;

public static class CompressionUtils
{
    public static string ZlibDecompressToString(byte[] data)
    {
        return Encoding.UTF8.GetString(CompressionUtils.ZlibDecompressToByteArray(data));
    }
    
    public static byte[] ZlibDecompressToByteArray(byte[] data)
    {
        MemoryStream memIn = null;
        MemoryStream memOut = null;
        ZlibStream zOut = null;

        try {
            memIn = new MemoryStream(data);
            memOut = new MemoryStream();

            // Writing into a decompressing ZlibStream sends the inflated bytes to memOut.
            // leaveOpen true keeps memOut usable for ToArray.
            zOut = new ZlibStream(memOut, CompressionMode.Decompress, true);
            CopyStream(memIn, zOut);

            return memOut.ToArray();
        } catch (Exception e) {
            throw e;
        } finally {
            IDisposableExtensions.DisposeSafely(memIn);
            IDisposableExtensions.DisposeSafely(memOut);
            IDisposableExtensions.DisposeSafely(zOut);
        }
    }

    public static byte[] ZlibCompress(string data)
    {
        return ZlibCompress(Encoding.UTF8.GetBytes(data));
    }
    
    public static byte[] ZlibCompress(byte[] data)
    {
        MemoryStream memory = null;
        ZlibStream zlibStream = null;
        BinaryWriter binaryWriter = null;
        try {
            memory = new MemoryStream();
            zlibStream = new ZlibStream(memory, CompressionMode.Compress, CompressionLevel.BestCompression, true);
            binaryWriter = new BinaryWriter(zlibStream);
            binaryWriter.Write(data);
            // Closing the writer closes the zlib stream, which writes the final compressed block.
            // Because of leaveOpen true, memory stays open, so ToArray afterwards returns the
            // complete output.
            binaryWriter.Close();
            return memory.ToArray();
        } catch (Exception e) {
            throw e;
        } finally {
            IDisposableExtensions.DisposeSafely(binaryWriter);
            IDisposableExtensions.DisposeSafely(zlibStream);
            IDisposableExtensions.DisposeSafely(memory);
        }
    }

    /// <summary>
    /// Copies data between two streams
    /// </summary>
    private static void CopyStream(Stream src, Stream dest)
    {
        byte[] buffer = new byte[1024];
        int len = src.Read(buffer, 0, buffer.Length);

        while (len > 0) {
            dest.Write(buffer, 0, len);
            len = src.Read(buffer, 0, buffer.Length);
        }

        dest.Flush();
    }
}
