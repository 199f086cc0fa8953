using System;
using System.Collections.Generic;

namespace VelviTecPro.Helpers
{
    /// <summary>
    /// Orders strings as a person would: where both strings have digits, the whole runs of
    /// digits compare by their value, so "T2" comes before "T10"; other characters compare
    /// ignoring case. A string that runs out first sorts first, and strings that are still equal
    /// compare ordinally ("T02" and "T2"), so the order is total. null comes first.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                int result;
                if (IsDigit(x[i]) && IsDigit(y[j]))
                {
                    int iEnd = DigitsEnd(x, i), jEnd = DigitsEnd(y, j);
                    result = CompareNumbers(x.Substring(i, iEnd - i), y.Substring(j, jEnd - j));
                    i = iEnd;
                    j = jEnd;
                }
                else
                {
                    result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    i++;
                    j++;
                }
                if (result != 0)
                    return result;
            }

            if (i < x.Length || j < y.Length)
                return i < x.Length ? 1 : -1;
            return string.CompareOrdinal(x, y);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static int DigitsEnd(string s, int start)
        {
            while (start < s.Length && IsDigit(s[start]))
                start++;
            return start;
        }

        // Compares two runs of digits by value without parsing them, so long runs cannot overflow.
        private static int CompareNumbers(string a, string b)
        {
            a = a.TrimStart('0');
            b = b.TrimStart('0');
            if (a.Length != b.Length)
                return a.Length < b.Length ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }
    }
}
