/*
 * Orders items by their leading decimal digits when both strings start with a number, so "9x"
 * sorts before "10a". Otherwise it falls back to a plain string comparison.
 */
using System.Collections.Generic;

namespace Renlavio.Phone
{
    class StringWithIndexComparer : IComparer<object>
    {
        /// <summary>
        /// Collects the run of numeric characters at the start of s. An empty run, or one too large
        /// for an int, reports false.
        /// </summary>
        private static bool ExtractInt(string s, out int i)
        {
            string num = "";
            for (int z = 0; z < s.Length; z++)
            {
                if (!char.IsNumber(s, z))
                {
                    break;
                }
                num = num + s[z];
            }
            if (string.IsNullOrEmpty(num))
            {
                i = 0;
                return false;
            }
            return int.TryParse(num, out i);
        }

        public int Compare(object x, object y)
        {
            var s1 = x.ToString();
            var s2 = y.ToString();
            int i1, i2;
            bool s1int = ExtractInt(s1, out i1);
            bool s2int = ExtractInt(s2, out i2);
            // Only the numeric prefixes are compared here, so "2a" and "2b" compare equal (0)
            // instead of falling through to the text comparison.
            if (s1int && s2int)
            {
                if (i1 < i2)
                    return -1;
                if (i1 > i2)
                    return 1;
                else return 0;
            }
            return string.Compare(x.ToString(), y.ToString());
        }
    }
}
