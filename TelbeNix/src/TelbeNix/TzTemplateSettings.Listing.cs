namespace TelbeNix
{
	/// <summary>
	/// What a template list shows and sorts by (TzTemplateSettingsComparer): its name, whether it
	/// is one of the shipped default templates and their order.
	/// </summary>
	public partial class TzTemplateSettings
	{
		public bool IsDefault;
		public int SystemIndex;
	}
}
