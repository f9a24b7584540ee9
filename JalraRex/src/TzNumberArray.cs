using System.Collections.Generic;

namespace JalraRex
{
    /// <summary>
    /// The numbers already used in a numbering (invoices, parties, payment orders, client names):
    /// Add stores a number and, when it is taken or below the first number, the next free one,
    /// and gives back the number actually stored.
    /// </summary>
    internal class TzNumberArray
    {
        private readonly HashSet<int> numbers = new HashSet<int>();
        private readonly int firstNum;

        internal TzNumberArray() : this(1) { }

        internal TzNumberArray(int firstNum)
        {
            this.firstNum = firstNum;
            MaxNum = firstNum - 1;
            LastNum = firstNum - 1;
        }

        /// <summary>The number stored last.</summary>
        internal int LastNum { get; private set; }

        /// <summary>The highest number stored.</summary>
        internal int MaxNum { get; private set; }

        internal bool Contains(int num)
        {
            return numbers.Contains(num);
        }

        /// <summary>The number that Add would store for num, without storing it.</summary>
        internal int TryAdd(int num)
        {
            if (num < firstNum)
                num = firstNum;
            while (numbers.Contains(num))
                num++;
            return num;
        }

        internal int Add(int num)
        {
            return Add(num, true);
        }

        /// <summary>
        /// Stores num; a taken number gives -1 unless nextFree asks for the next free one instead.
        /// </summary>
        internal int Add(int num, bool nextFree)
        {
            if (!nextFree && numbers.Contains(num))
                return -1;
            if (nextFree)
                num = TryAdd(num);
            numbers.Add(num);
            LastNum = num;
            if (num > MaxNum)
                MaxNum = num;
            return num;
        }
    }

    /// <summary>
    /// The document numbers of one number range of a fiscal year. The ranges of a year follow each
    /// other in the order of their start numbers: a range ends before the next one starts, the last
    /// one has no end (int.MaxValue).
    /// </summary>
    internal class TzTransactionNumberArray : TzNumberArray
    {
        internal TzTransactionNumberArray(int numRangeID, int startNum, int currNum, TzTransactionNumberArray prevArray)
            : base(startNum)
        {
            NumRangeID = numRangeID;
            StartNum = startNum;
            StopNum = int.MaxValue;
            this.currNum = currNum;
            if (prevArray != null)
                prevArray.StopNum = startNum - 1;
        }

        internal int NumRangeID { get; private set; }

        internal int StartNum { get; private set; }

        internal int StopNum { get; private set; }

        private int currNum;

        /// <summary>The range's next number: as the database holds it, a new one marks the range updated (to be written back).</summary>
        internal int CurrNum
        {
            get { return currNum; }
            set { IsUpdated |= value != currNum; currNum = value; }
        }

        /// <summary>Set when the range's current number has to be written back.</summary>
        internal bool IsUpdated { get; set; }
    }

    /// <summary>
    /// The free (text) numbers already used, e.g. of invoices: a taken number is counted up in its
    /// trailing digits ("R-009" gives "R-010") until it is free.
    /// </summary>
    internal class TzCharacterNumberArray
    {
        private readonly HashSet<string> numbers = new HashSet<string>();

        /// <summary>The number stored last.</summary>
        internal string LastNum { get; private set; }

        internal bool Contains(string num)
        {
            return numbers.Contains(num ?? string.Empty);
        }

        internal string Add(string num)
        {
            num = num ?? string.Empty;
            while (numbers.Contains(num))
                num = Next(num);
            numbers.Add(num);
            LastNum = num;
            return num;
        }

        private static string Next(string num)
        {
            int start = num.Length;
            while (start > 0 && char.IsDigit(num[start - 1]))
                start--;
            if (start == num.Length)
                return num + "1";
            char[] digits = num.Substring(start).ToCharArray();
            int i = digits.Length - 1;
            while (i >= 0 && digits[i] == '9')
                digits[i--] = '0';
            if (i < 0)
                return num.Substring(0, start) + "1" + new string(digits);
            digits[i]++;
            return num.Substring(0, start) + new string(digits);
        }
    }
}
