namespace IxtaVik
{
	[TzSetupTable(TzTable.Country, true)]
	public enum TzCountryFrnFilter
	{
		Code,
		CountryIsoCodeOther
	}
}
