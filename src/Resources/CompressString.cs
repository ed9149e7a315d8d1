/*
 * Turns text into a Base64 string that holds a headered LZMA stream, and turns such a string back
 * into text. LZMACompress writes the encoder's 5-byte properties block, then the UTF-8 byte count
 * as 8 little-endian bytes, then the compressed data. LZMADecompress reads that 5 + 8 byte header
 * in the same order before decoding, so the two methods must keep this layout in step.
 */
using SevenZip.Compression.LZMA;
using System;
using System.IO;
using System.Linq;

namespace medicine.Resources
{
    public class CompressString
    {
        public static string LZMACompress(string text)
        {
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(text);

            Encoder encoder = new Encoder();

            using (MemoryStream inputStream = new MemoryStream(inputBytes))
            using (MemoryStream outputStream = new MemoryStream())
            {
                encoder.WriteCoderProperties(outputStream);
                for (int i = 0; i < 8; i++)
                {
                    // The length goes out low byte first, so a 3-byte input writes 03 00 00 00 00
                    // 00 00 00.
                    outputStream.WriteByte((byte)(inputStream.Length >> (8 * i)));
                }

                // Passing -1 for both sizes lets the encoder run until the input stream ends.
                encoder.Code(inputStream, outputStream, -1, -1, null);

                return Convert.ToBase64String(outputStream.ToArray());
            }
        }
        public static string LZMADecompress(string text)
        {
            byte[] compressedBytes = Convert.FromBase64String(text);
            Decoder decoder = new Decoder();

            using (MemoryStream compressedStream = new MemoryStream(compressedBytes))
            using (MemoryStream outputStream = new MemoryStream())
            {
                // Read coder properties
                byte[] properties = new byte[5];
                compressedStream.Read(properties, 0, 5);

                // Read uncompressed size
                byte[] fileLengthBytes = new byte[8];
                compressedStream.Read(fileLengthBytes, 0, 8);
                long outSize = BitConverter.ToInt64(fileLengthBytes, 0);

                decoder.SetDecoderProperties(properties);
                // The 13 header bytes are already consumed, so decoding starts at the compressed
                // data and stops once outSize bytes have been produced.
                decoder.Code(compressedStream, outputStream, compressedStream.Length, outSize, null);

                return System.Text.Encoding.UTF8.GetString(outputStream.ToArray());
            }
        }
    }
}
