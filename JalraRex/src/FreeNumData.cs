using System;

namespace JalraRex
{
    /// <summary>
    /// A free (text) invoice number split into its text part (free) and the number its trailing
    /// digits hold (num): "R-009" is "R-" and 9 and gives back "R-009". Two are equal when text
    /// (case ignored) and number are; they sort from the highest number down, so a counter can
    /// be taken back over numbers given back one after the other.
    /// </summary>
    internal class FreeNumData : IComparable<FreeNumData>
    {
        internal string free;
        internal int num;
        private readonly int digits;

        internal FreeNumData(string freeNum)
        {
            freeNum = freeNum ?? string.Empty;
            int start = freeNum.Length;
            while (start > 0 && char.IsDigit(freeNum[start - 1]))
                start--;
            free = freeNum.Substring(0, start);
            digits = freeNum.Length - start;
            if (digits == 0 || !int.TryParse(freeNum.Substring(start), out num))
                num = 0;
        }

        public int CompareTo(FreeNumData other)
        {
            return other.num.CompareTo(num);
        }

        public override bool Equals(object obj)
        {
            FreeNumData other = obj as FreeNumData;
            return other != null && other.num == num && StringComparer.OrdinalIgnoreCase.Equals(other.free, free);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(free) ^ num;
        }

        public override string ToString()
        {
            return free + num.ToString().PadLeft(digits, '0');
        }
    }
}
