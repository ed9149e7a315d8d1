/*
 * Computes two string digests, each rebuilt from scratch on every call. The first is a SHA-256
 * over the string's UTF-16 bytes, returned as lowercase hex. The second is a table-driven 16-bit
 * CRC over the string's ASCII bytes, returned as four uppercase hex digits.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace medicine.Resources
{
    public class Crypt
    {
        public static string sha256(string inputString)
        {
            SHA256Managed crypt = new SHA256Managed();
            string result = String.Empty;
            // Encoding.Unicode gives two bytes per character, so the digest differs from one taken
            // over UTF-8 for the same text; the result is always 64 hex characters.
            byte[] crypto = crypt.ComputeHash(Encoding.Unicode.GetBytes(inputString));

            foreach (byte bit in crypto)
            {
                result += bit.ToString("x2");
            }

            return result;
        }

        public static string Crc16Ccitt(string inputString)
        {
            // Characters outside ASCII become '?' here, so strings that differ only in such
            // characters get the same CRC.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(inputString);

            const ushort polynomial = 0x1021;
            ushort[] table = new ushort[256];
            ushort crc = 0xFFFF;

            // Initialize the CRC table
            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort crcValue = 0;
                // Each entry is the CRC remainder of index i placed in the high byte, worked bit
                // by bit through the polynomial.
                ushort c = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)
                {
                    if (((crcValue ^ c) & 0x8000) != 0)
                    {
                        crcValue = (ushort)((crcValue << 1) ^ polynomial);
                    }
                    else
                    {
                        crcValue <<= 1;
                    }
                    c <<= 1;
                }

                table[i] = crcValue;
            }

            // Compute the CRC
            foreach (byte b in bytes)
            {
                // The high byte of crc XOR the input byte picks a table entry, and the ushort cast
                // drops the bits shifted above 16. The final value is padded to four digits, so
                // 0xA3 prints as "00A3".
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xFF & b))]);
            }

            // Return CRC as a hex string
            return crc.ToString("X4");
        }
    }
}
