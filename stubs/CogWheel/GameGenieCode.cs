// Stand-in for the CogWheel Master System / Game Gear emulator core: a plain console that draws a marker; not the real emulator.

using System;
using System.Globalization;
using System.Text;

namespace SonicJewels.CogWheel
{
    /// <summary>A decoded Game Gear / Master System Game Genie code (DDA-AAA or DDA-AAA-RRR).</summary>
    public class GameGenieCode
    {
        /// <summary>The ROM address the code patches.</summary>
        public int Address { get; private set; }

        /// <summary>The byte written at <see cref="Address"/>.</summary>
        public byte Value { get; private set; }

        /// <summary>The byte the ROM must hold at <see cref="Address"/> for the patch to apply; null for a 6-digit code.</summary>
        public byte? Reference { get; private set; }

        /// <summary>Decodes a 6 or 9 hex digit code, with dashes (DDA-AAA[-RRR]) or without, in any case.</summary>
        public static GameGenieCode Decode(string code)
        {
            if (code == null)
            {
                throw new FormatException("Invalid Game Genie code (null)");
            }

            string text = code.Trim();
            string digits;
            if (text.Length == 6 || text.Length == 9)
            {
                digits = text;
            }
            else if (text.Length == 7 && text[3] == '-')
            {
                digits = text.Substring(0, 3) + text.Substring(4, 3);
            }
            else if (text.Length == 11 && text[3] == '-' && text[7] == '-')
            {
                digits = text.Substring(0, 3) + text.Substring(4, 3) + text.Substring(8, 3);
            }
            else
            {
                throw new FormatException("Invalid Game Genie code '" + code + "'");
            }

            int[] d = new int[digits.Length];
            for (int i = 0; i < digits.Length; i++)
            {
                int n = HexValue(digits[i]);
                if (n < 0)
                {
                    throw new FormatException("Invalid Game Genie code '" + code + "'");
                }
                d[i] = n;
            }

            GameGenieCode result = new GameGenieCode();
            result.Value = (byte)((d[0] << 4) | d[1]);
            result.Address = ((~d[5] & 0xF) << 12) | (d[2] << 8) | (d[3] << 4) | d[4];
            if (d.Length == 9)
            {
                int b = (d[6] << 4) | d[8];
                int rotated = ((b >> 2) | (b << 6)) & 0xFF;
                result.Reference = (byte)(rotated ^ 0xBA);
            }
            return result;
        }

        /// <summary>Rebuilds the canonical upper-case dashed form of the code.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(11);
            sb.Append(Value.ToString("X2", CultureInfo.InvariantCulture));
            sb.Append(HexDigit(Address >> 8));
            sb.Append('-');
            sb.Append(HexDigit(Address >> 4));
            sb.Append(HexDigit(Address));
            sb.Append(HexDigit(~(Address >> 12)));
            if (Reference.HasValue)
            {
                int x = Reference.Value ^ 0xBA;
                int b = ((x << 2) | (x >> 6)) & 0xFF;
                int d7 = b >> 4;
                sb.Append('-');
                sb.Append(HexDigit(d7));
                sb.Append(HexDigit(d7 ^ 8));
                sb.Append(HexDigit(b));
            }
            return sb.ToString();
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            return -1;
        }

        private static char HexDigit(int n)
        {
            return "0123456789ABCDEF"[n & 0xF];
        }
    }
}
