namespace IxtaVik
{
	/// <summary>Amount and rate arithmetic of the currency handling.</summary>
	public static partial class TzFormat
	{
		/// <summary>A text not (yet) localized: the format with its arguments.</summary>
		public static string CreateText(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		/// <summary>
		/// The rate of a foreign amount: home amount per currencyUnit foreign units (6 places), also
		/// given back through rate; without a foreign amount rate stays as it is. 150 home for
		/// 100 foreign per unit 1 gives 1.5.
		/// </summary>
		public static decimal CalcRate(decimal amount, decimal amountFC, decimal currencyUnit, ref decimal rate)
		{
			if (amountFC != decimal.Zero)
				rate = decimal.Round(amount * currencyUnit / amountFC, 6);
			return rate;
		}

		/// <summary>The rate as above, for a caller that keeps its own rate.</summary>
		public static decimal CalcRate(decimal amount, decimal amountFC, decimal currencyUnit, decimal rate)
		{
			return CalcRate(amount, amountFC, currencyUnit, ref rate);
		}
	}
}
