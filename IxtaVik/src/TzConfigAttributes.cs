using System;

namespace IxtaVik
{
	/// <summary>
	/// Marks a class whose TzConfigItem members are kept in the user's configuration; NameProperty,
	/// when given, names the member whose value tells instances of the class apart.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TzCustomConfigClassAttribute : Attribute
	{
		public TzCustomConfigClassAttribute() { }

		public TzCustomConfigClassAttribute(string nameProperty)
		{
			NameProperty = nameProperty;
		}

		public string NameProperty { get; private set; }
	}

	/// <summary>
	/// Marks a settings class that is stored as a whole.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TzConfigClassAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property or field that is kept in the configuration.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class TzConfigItemAttribute : Attribute
	{
	}
}
