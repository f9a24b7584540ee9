using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;

namespace LanviRa
{
	/// <summary>
	/// Put on a property to give it its own text form in a CustomSerializer string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class CustomSerializerAttribute : Attribute
	{
		public abstract string Serialize(object value);

		public abstract object Deserialize(string value);
	}

	/// <summary>
	/// Writes an object's type and its public read/write properties as XML text and builds the
	/// object again from that text. Null properties are left out; a property with a
	/// CustomSerializerAttribute is written by that attribute, any other through its type converter.
	/// </summary>
	public class CustomSerializer
	{
		public string Serialize(object value)
		{
			XElement root = new XElement("Object", new XAttribute("Type", value.GetType().AssemblyQualifiedName));
			foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
					continue;
				object propertyValue = property.GetValue(value);
				if (propertyValue == null)
					continue;
				CustomSerializerAttribute custom = property.GetCustomAttribute<CustomSerializerAttribute>(true);
				string text = custom != null ? custom.Serialize(propertyValue) : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(propertyValue);
				root.Add(new XElement("Property", new XAttribute("Name", property.Name), text));
			}
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Properties the type no longer has are skipped.
		/// </summary>
		public object Deserialize(string text)
		{
			XElement root = XElement.Parse(text);
			Type type = Type.GetType((string)root.Attribute("Type"), true);
			object value = Activator.CreateInstance(type);
			foreach (XElement element in root.Elements("Property"))
			{
				PropertyInfo property = type.GetProperty((string)element.Attribute("Name"), BindingFlags.Public | BindingFlags.Instance);
				if (property == null || !property.CanWrite)
					continue;
				CustomSerializerAttribute custom = property.GetCustomAttribute<CustomSerializerAttribute>(true);
				property.SetValue(value, custom != null ? custom.Deserialize(element.Value) : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(element.Value));
			}
			return value;
		}
	}
}
