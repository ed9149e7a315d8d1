/*
 * Static helpers used across the app. They pack an int into a Guid and back, and encode a Guid as
 * a base-36 string and decode it again. That encoding uses long division and multiply-add on
 * 16-byte big-endian buffers. The class also fills a model's public properties from a dictionary
 * by reflection. Text helpers strip Vietnamese diacritics for accent-insensitive matching, check
 * that a string holds only digits and dots, and convert colours to and from hex strings.
 */
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Key = System.Windows.Input.Key;

namespace medicine
{
    public class hotro
    {

        /// <summary>
        /// Digit values are positions in this string, so 'a' is 10 and 'z' is 35; decoding
        /// lower-cases input to match.
        /// </summary>
        private const string Alphabet = "0123456789abcdefghijklmnopqrstuvwxyz"; // 36 chars

        // Convert int -> Guid (128-bit)
        public static Guid IntToGuid(int value)
        {
            // The int's bytes fill the first four of sixteen bytes and the rest stay zero. On a
            // little-endian machine IntToGuid(1) gives 00000001-0000-0000-0000-000000000000.
            var bytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        // Convert Guid -> int (lấy 4 byte đầu)
        public static int GuidToInt(Guid guid)
        {
            // Reads back the same first four bytes, so GuidToInt(IntToGuid(n)) returns n.
            var bytes = guid.ToByteArray(); // little endian order
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Convert Guid -> Base36 string (encode 16 bytes to base36).
        /// </summary>
        public static string GuidToBase36(Guid guid)
        {
            var bytes = guid.ToByteArray();           // 16 bytes

            // Reversing makes the last byte of ToByteArray the most significant. Base36ToGuid
            // reverses again, so the two methods are inverses. For IntToGuid(1) the reversed
            // buffer is fifteen zeros then 1, which encodes as "1".
            Array.Reverse(bytes);

            // A zero Guid would give an empty loop, so it is mapped to "0" directly.
            if (IsZero(bytes)) return "0";

            var sb = new List<char>();
            while (!IsZero(bytes))
            {
                // Each pass divides the whole buffer by 36 in place and yields the lowest
                // remaining digit. Digits therefore come out least significant first, hence the
                // reverse below.
                int rem = DivMod(bytes, 36); // chia bytes cho 36, trả về remainder
                sb.Add(Alphabet[rem]);
            }

            sb.Reverse();
            return new string(sb.ToArray());
        }

        /// <summary>
        /// Convert Base36 string -> Guid (decode back to 16 bytes).
        /// </summary>
        public static Guid Base36ToGuid(string base36)
        {
            // Null or empty input throws. Otherwise surrounding spaces are trimmed and case is
            // ignored, and any character outside 0-9 or a-z raises FormatException before decoding
            // starts.
            if (string.IsNullOrEmpty(base36)) throw new ArgumentException("base36 cannot be null or empty");
            base36 = base36.Trim().ToLowerInvariant();

            foreach (char c in base36)
            {
                if (Alphabet.IndexOf(c) < 0)
                    throw new FormatException($"Invalid base36 char: {c}");
            }

            // Build numeric big integer in a big-endian byte array.
            var bytes = new byte[16]; // 128 bits, big-endian representation

            foreach (char c in base36)
            {
                int val = Alphabet.IndexOf(c);
                // Horner's rule: for "1z" the buffer becomes 1, then 1*36+35 = 71. A value past
                // 128 bits throws from MultiplyAdd.
                MultiplyAdd(bytes, 36, val); // bytes = bytes * 36 + val
            }

            // bytes currently is big-endian number; construct Guid from big-endian bytes:
            // Guid constructor expects little-endian order for its parsing, so reverse.
            Array.Reverse(bytes);
            return new Guid(bytes);
        }

        // ---------- Helper math ops on big-endian byte arrays ----------

        // Divide byte array by divisor, returns remainder and modifies buffer (big-endian).
        // Simple long division with carry.
        private static int DivMod(byte[] buffer, int divisor)
        {
            // Walks from the most significant byte. The running remainder is always below the
            // divisor, so carry*256+byte stays small. Example: [0x01,0x00] (256) divided by 36
            // becomes [0,7] with remainder 4, since 7*36+4 = 256.
            if (divisor <= 0) throw new ArgumentOutOfRangeException(nameof(divisor));
            long carry = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                // build number: carry * 256 + buffer[i]
                carry = (carry << 8) | buffer[i];
                long q = carry / divisor;
                long r = carry % divisor;
                buffer[i] = (byte)q;
                carry = r;
            }
            return (int)carry;
        }

        // Multiply big-endian buffer by multiplier and add addend (multiplier small e.g. 36)
        // After operation, buffer contains (buffer * multiplier + addend) mod 256^len
        private static void MultiplyAdd(byte[] buffer, int multiplier, int addend)
        {
            // Works from the last, least significant byte up, with the addend as the starting
            // carry. For a buffer holding 1, multiplier 36 and addend 5, the last byte becomes 41
            // and the carry 0.
            if (multiplier <= 0) throw new ArgumentOutOfRangeException(nameof(multiplier));
            if (addend < 0) throw new ArgumentOutOfRangeException(nameof(addend));

            int len = buffer.Length;
            int carry = addend; // start with addend as carry
            for (int i = len - 1; i >= 0; i--)
            {
                // current = buffer[i]*multiplier + carry
                long cur = (long)buffer[i] * multiplier + carry;
                buffer[i] = (byte)(cur & 0xFF);
                carry = (int)(cur >> 8);
            }

            // result overflowing beyond 128 bits is rejected
            if (carry != 0)
            {
                // Any carry left after the top byte means the value does not fit in 16 bytes, so
                // decoding stops with an error instead of wrapping.
                throw new FormatException("Value exceeds 128 bits (UUID) when decoding base36 string.");
            }
        }

        private static bool IsZero(byte[] buffer)
        {
            foreach (var b in buffer) if (b != 0) return false;
            return true;
        }
        public static T TransformMeToModel<T>(IDictionary<string, object> lem) where T : new()
        {
            // Each public instance property with a matching dictionary key is set; properties
            // without a key keep their defaults. Decimal targets go through Convert.ToDecimal, so
            // an int or double value works. Every other type is assigned as is and must already
            // match the property type.
            T obj = new T();
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (lem.TryGetValue(prop.Name, out var value))
                {
                    if (prop.PropertyType == typeof(decimal))
                    {
                        prop.SetValue(obj, Convert.ToDecimal(value));
                    }
                    else
                    {
                        prop.SetValue(obj, value);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Row 0 holds the plain letters "aeouidy". Row i lists the marked forms, upper and lower
        /// case, of the letter at index i-1 in row 0. So row 1 maps to 'a' and row 6 ("đĐ") maps to
        /// 'd'.
        /// </summary>
        private static readonly string[] VietnameseSigns = new string[]
        {
            "aeouidy",
            "áàạảãâấầậẩẫăắằặẳẵÁÀẠẢÃÂẤẦẬẨẪĂẮẰẶẲẴ",
            "éèẹẻẽêếềệểễÉÈẸẺẼÊẾỀỆỂỄ",
            "óòọỏõôốồộổỗơớờợởỡÓÒỌỎÕÔỐỒỘỔỖƠỚỜỢỞỠ",
            "úùụủũưứừựửữÚÙỤỦŨƯỨỪỰỬỮ",
            "íìịỉĩÍÌỊỈĨ",
            "đĐ",
            "ýỳỵỷỹÝỲỴỶỸ"
        };

        /// <summary>
        /// Replaces every marked character with its plain lower-case letter: "Đường" becomes
        /// "duong" and "ẤM" becomes "aM". Characters without marks pass through unchanged.
        /// </summary>
        public static string RemoveSign4VietnameseString(string str)
        {
            for (int i = 1; i < VietnameseSigns.Length; i++)
            {
                for (int j = 0; j < VietnameseSigns[i].Length; j++)
                    str = str.Replace(VietnameseSigns[i][j], VietnameseSigns[0][i - 1]);
            }
            return str;
        }

        public static bool contans(string text1, string text2, bool start = false)
        {
            // Both strings are lower-cased and stripped of marks, then text2 is searched anywhere
            // in text1 or, with start set, only at its beginning. A null or blank text1 always
            // gives false, and an empty text2 gives true.
            if (string.IsNullOrWhiteSpace(text1)) return false;
            text1 = RemoveSign4VietnameseString(text1.ToLower());
            text2 = RemoveSign4VietnameseString(text2.ToLower());
            if (start == false)
            {
                if (text1.IndexOf(text2) > -1) return true;
            } else
            {
                if (text1.StartsWith(text2)) return true;
            }
            
            return false;
        }
        private static readonly Regex _regexNumber = new Regex("[^0-9.]+");
        public static bool IsNumberAllowed(string text)
        {
            // The pattern matches any run of characters other than digits and '.', so "12.5" and
            // "" are allowed and "1,5" is not.
            return !_regexNumber.IsMatch(text);
        }

        public static Color ColorFromHex(string hex)
        {
            // Blank input and any length other than 6 or 8 after removing '#' give Transparent.
            // Six digits read as RRGGBB and eight as AARRGGBB. A non-hex character makes
            // byte.Parse throw.
            if (string.IsNullOrWhiteSpace(hex)) return Colors.Transparent;
            // Bỏ dấu '#'
            hex = hex.TrimStart('#');

            // Nếu là dạng #RRGGBB
            if (hex.Length == 6)
            {
                byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
                return Color.FromRgb(r, g, b);
            }
            // Nếu là dạng #AARRGGBB
            else if (hex.Length == 8)
            {
                byte a = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                byte r = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                byte g = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
                byte b = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
                return Color.FromArgb(a, r, g, b);
            }
            else
            {
                return Colors.Transparent;
            }
        }

        public static string ToHex(System.Windows.Media.Color color, bool includeHash = true, bool includeAlpha = false)
        {
            // Uses two upper-case hex digits per channel: Color with A=255, R=255, G=0, B=128
            // gives "#FF0080", or "#FFFF0080" with alpha.
            if (includeAlpha)
                return (includeHash ? "#" : "") + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            return (includeHash ? "#" : "") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

    }

}
