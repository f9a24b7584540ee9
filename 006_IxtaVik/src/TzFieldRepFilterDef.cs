namespace IxtaVik
{
	public enum TzFieldRepFilterDef
	{
		fl_filterBody
	}
}
