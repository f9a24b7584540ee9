using System;

namespace IxtaVik
{
	public static partial class TzFormat
	{
		/// <summary>
		/// An amount rounded as the client books it: to 0.05 with Swiss rounding, else to 0.01
		/// (halves away from zero).
		/// </summary>
		public static decimal CalcConvertion(decimal amount, bool swissRounded)
		{
			if (swissRounded)
				return decimal.Round(amount * 20m, 0, MidpointRounding.AwayFromZero) / 20m;
			return decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// The home amount of a foreign amount at rate home per currencyUnit foreign units (the
		/// inverse of CalcRate), rounded as CalcConvertion does: 100 foreign at 1.5 per 1 gives 150.
		/// </summary>
		public static decimal CalcAmount(decimal amountFC, decimal rate, decimal currencyUnit, bool swissRounded)
		{
			if (currencyUnit == decimal.Zero)
				return decimal.Zero;
			return CalcConvertion(amountFC * rate / currencyUnit, swissRounded);
		}

		/// <summary>
		/// The foreign amount of a home amount at rate home per currencyUnit foreign units, to
		/// 0.01; without a rate 0.
		/// </summary>
		public static decimal CalcFCAmount(decimal amount, decimal rate, decimal currencyUnit)
		{
			if (rate == decimal.Zero)
				return decimal.Zero;
			return decimal.Round(amount * currencyUnit / rate, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// CalcFCAmount that also gives back through factor the foreign units per home unit it
		/// converted with (currencyUnit / rate, 6 places); without a rate factor stays as it is.
		/// </summary>
		public static decimal CalcFCAmount(decimal amount, decimal rate, decimal currencyUnit, ref decimal factor)
		{
			if (rate != decimal.Zero)
				factor = decimal.Round(currencyUnit / rate, 6);
			return CalcFCAmount(amount, rate, currencyUnit);
		}

		/// <summary>
		/// Splits an amount into net amount and VAT at vatRate percent. With inclusive the amount
		/// holds its VAT (an invoice's or a discount's gross: 107.70 at 7.7 gives 100 + 7.70), the
		/// VAT rounded as CalcConvertion does; else it is the net amount and the VAT comes on top,
		/// unrounded (a posting's net amount in the VAT control, which rounds it itself: 100 at 7.7
		/// gives 7.70). A quote (percent) above 0 counts only that share of the VAT. amount gets the
		/// net amount, vatAmount the VAT, which is also given back.
		/// </summary>
		public static decimal CalcVATAmount(decimal value, decimal vatRate, decimal vatQuote, bool inclusive, bool swissRounded, ref decimal amount, ref decimal vatAmount)
		{
			decimal vat = inclusive ? value * vatRate / (100m + vatRate) : value * vatRate / 100m;
			if (vatQuote > decimal.Zero)
				vat = vat * vatQuote / 100m;
			vatAmount = inclusive ? CalcConvertion(vat, swissRounded) : vat;
			amount = inclusive ? value - vatAmount : value;
			return vatAmount;
		}

		public static decimal CalcVATAmount(decimal value, decimal vatRate, decimal vatQuote, bool inclusive, ref decimal amount, ref decimal vatAmount)
		{
			return CalcVATAmount(value, vatRate, vatQuote, inclusive, false, ref amount, ref vatAmount);
		}
	}
}
