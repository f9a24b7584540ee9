/*
 * Serializes settings objects to XML and back by reflecting over their properties. WriteSettings
 * and ReadSettings sort each property into the same four kinds: a SettingsList<T> written as Item
 * children, a nested ISettings written with a type attribute, a collection handed to
 * XmlSerializer, or a scalar converted through ReflectionHelper. Reading matches child element
 * names to property names and skips unknown ones. The static Serialize and Deserialize wrap an
 * object in SettingsWrapper<T>, and the two virtual hooks let subclasses adjust state around each
 * pass.
 */
namespace RenvaVex
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    public class Settings : ISettings, IXmlSerializable
    {
	    public System.Xml.Schema.XmlSchema GetSchema()
	    {
		    return null;
	    }

	    /// <summary>
	    /// Fills this instance in place, because ReadSettings reuses the owner when no property is
	    /// given, then consumes the end tag of the element XmlSerializer positioned the reader on.
	    /// </summary>
	    public void ReadXml(System.Xml.XmlReader reader)
		{
			try
			{
				ReadSettings(reader, this, null);
				reader.ReadEndElement(); 

            }
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			WriteSettings(writer, this, null);
		}

		#region Read

		/// <summary>
		/// The equality test is needed because a property declared as ISettings itself does not
		/// list ISettings among its own interfaces.
		/// </summary>
		private static bool IsSettingsProperty(Dictionary<string, Type> propertyTypes, string nodeName)
		{
			return propertyTypes.ContainsKey(nodeName) && (propertyTypes[nodeName].Equals(typeof(ISettings)) || propertyTypes[nodeName].GetInterfaces().Contains(typeof(ISettings)));
		}

		/// <summary>
		/// True for a declared ICollection&lt;T&gt; or any type implementing ICollection&lt;T&gt;,
		/// such as List&lt;T&gt; or T[]. A string implements only IEnumerable&lt;char&gt;, so it
		/// stays a scalar.
		/// </summary>
		private static bool IsListProperty(Dictionary<string, System.Type> propertyTypes, string nodeName)
		{
			if (!propertyTypes.ContainsKey(nodeName))
				return false;

			Type type = propertyTypes[nodeName];

			Type tColl = typeof(ICollection<>);

			if (type.IsGenericType && tColl.IsAssignableFrom(type.GetGenericTypeDefinition()))
			{
				return true;
			}
			else
			{
				foreach (Type it in type.GetInterfaces())
				{
					if (it.IsGenericType && it.GetGenericTypeDefinition() == tColl)
						return true;
				}
			}

			return type.Equals(typeof(IList<>)) || type.GetInterfaces().Contains(typeof(IList<>));
		}

		/// <summary>
		/// Matches only a type built from SettingsList&lt;&gt; itself, so a non-generic class
		/// deriving from it is not treated as a settings list.
		/// </summary>
		private static bool IsSettingsListProperty(Dictionary<string, System.Type> propertyTypes, string nodeName)
		{
			if (!propertyTypes.ContainsKey(nodeName))
				return false;

			Type type = propertyTypes[nodeName];

			return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(SettingsList<>));
		}

		/// <summary>
		/// Runs in three modes. With a property, it creates the type named by the element's type
		/// attribute, checked against the property type, and assigns it. With neither owner nor
		/// property, as for list items, it only creates that type. With an owner alone, it fills
		/// the owner. An empty element yields null and leaves the property untouched, and empty
		/// child elements keep their constructed values.
		/// </summary>
		private object ReadSettings(XmlReader reader, object propertyOwner, System.Reflection.PropertyInfo property)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return null;
			}

			object obj = propertyOwner;

			if (property != null || propertyOwner == null)
			{
				obj = Activator.CreateInstance(GetSettingsType(reader.GetAttribute("type"), property == null ? null : property.PropertyType)) as ISettings;

				if (property != null)
				{
					property.SetValue(propertyOwner, obj);
				}
			}

			Dictionary<string, Type> actionPropertyTypes = new Dictionary<string, Type>();
			Dictionary<string, System.Reflection.PropertyInfo> actionPropertyInfos = new Dictionary<string, System.Reflection.PropertyInfo>();

			ReflectionHelper.GetTypePropertyDic(obj.GetType(), ref actionPropertyTypes, ref actionPropertyInfos);

			reader.Read();

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (reader.IsEmptyElement)
				{
					reader.Read();
					continue;
				}

				string nodeName = reader.Name;

				if (actionPropertyInfos.ContainsKey(nodeName))
				{
					if (IsSettingsListProperty(actionPropertyTypes, nodeName))
					{
						ReadSettingsList(reader, obj, actionPropertyInfos[nodeName]);
					}
					else if (IsSettingsProperty(actionPropertyTypes, nodeName))
					{
						ReadSettings(reader, obj, actionPropertyInfos[nodeName]);
					}
					else if (IsListProperty(actionPropertyTypes, nodeName))
					{
						ReadList(reader, obj, nodeName, actionPropertyTypes, actionPropertyInfos);
					}
					else
					{
						ReadValue(reader, obj, nodeName, actionPropertyTypes, actionPropertyInfos);
					}
				}
				else
				{
					// An element that names no property is skipped along with its whole subtree,
					// which leaves the reader on its end tag for the ReadEndElement below.
					ReadUnknownValue(reader, false); 
				}
				reader.ReadEndElement();

			}

			(obj as Settings)?.OnAfterDeserialize();

			return obj;
		}

		/// <summary>
		/// With a null baseType, as for list items, only the ISettings check applies; otherwise the
		/// resolved type must also fit the declared property type.
		/// </summary>
		private static Type GetSettingsType(string typeName, Type baseType)
		{
			Type type = ReflectionHelper.GetTypeFrom(typeName, baseType);

			if (type == null || !typeof(ISettings).IsAssignableFrom(type) || (baseType != null && !baseType.IsAssignableFrom(type)))
			{
				throw new XmlException(string.Format("Type '{0}' is not a valid settings type.", typeName));
			}

			return type;
		}

		/// <summary>
		/// Nested elements recurse with readEnd true so their end tags are consumed, while the
		/// outermost call leaves the reader on its own end tag for the caller.
		/// </summary>
		private void ReadUnknownValue(XmlReader reader, bool readEnd)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.Read();

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (reader.IsEmptyElement)
				{
					reader.Read();
				}
				else if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					ReadUnknownValue(reader, true); 
				}
				else
				{
					reader.Read();
				}
			}

			if (readEnd)
			{
				reader.ReadEndElement();
			}
		}

		private void ReadValue(XmlReader reader, object obj, string propertyName, Dictionary<string, Type> actionPropertyTypes, Dictionary<string, System.Reflection.PropertyInfo> actionPropertyInfos)
		{
			reader.ReadStartElement(propertyName);

			object value = ReflectionHelper.StringToValue(reader.Value, actionPropertyTypes[propertyName]);

			// A property named Password, in any letter case, is stored as base64 of its
			// Encoding.Default bytes, so "abc" is saved as "YWJj" and decoded back here;
			// WriteValue does the encoding.
			if (StringComparer.OrdinalIgnoreCase.Compare(propertyName, "Password") == 0)
			{
				value = Encoding.Default.GetString(Convert.FromBase64String(value.ToString()));
			}
			 
			actionPropertyInfos[propertyName].SetValue(obj, value);

			reader.Read();
		}

		/// <summary>
		/// The property element wraps the root that XmlSerializer wrote for the declared collection
		/// type, for example ArrayOfString for List&lt;string&gt;, and Deserialize reads that root
		/// whole.
		/// </summary>
		private void ReadList(XmlReader reader, object obj, string propertyName, Dictionary<string, Type> actionPropertyTypes, Dictionary<string, System.Reflection.PropertyInfo> actionPropertyInfos)
		{
            reader.ReadStartElement(propertyName);

			XmlSerializer serializer = new XmlSerializer(actionPropertyTypes[propertyName]);

			actionPropertyInfos[propertyName].SetValue(obj, serializer.Deserialize(reader));
        }

        private void ReadSettingsList(XmlReader reader, object propertyOwner, System.Reflection.PropertyInfo property)
		{

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			// The list instance comes from the type attribute, checked against the declared
			// SettingsList<T> type, and is attached to the owner before any item is read. Each
			// Item names its own type, so different settings classes can share one list.
			ISettings obj = Activator.CreateInstance(GetSettingsType(reader.GetAttribute("type"), property.PropertyType)) as ISettings;

			property.SetValue(propertyOwner, obj);

			reader.Read();

			System.Reflection.MethodInfo miAdd = obj.GetType().GetMethod("Add");

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (reader.IsEmptyElement)
				{
					reader.Read();
					continue;
				}

				object prop = ReadSettings(reader, null, null);

				miAdd.Invoke(obj, new object[] { prop });

				reader.ReadEndElement();
			}
		}


		#endregion

		#region Write

		/// <summary>
		/// A null value writes nothing, so on reading the element is absent and the property keeps
		/// its constructed value. With a property, the object is wrapped in an element named after
		/// that property, whose type attribute holds the runtime full name. Without one, as for the
		/// root and list items, the properties go into the current element.
		/// </summary>
		private static void WriteSettings(XmlWriter writer, object obj, System.Reflection.PropertyInfo property)
		{
			if (obj == null)
				return;

			(obj as Settings)?.OnBeforeSerialize();

			if (property != null)
			{
				string settingsTypeName = obj.GetType().FullName;

				writer.WriteStartElement(property.Name);
				writer.WriteAttributeString("type", settingsTypeName);
			}

			Dictionary<string, Type> propertyTypes = new Dictionary<string, Type>();
			Dictionary<string, System.Reflection.PropertyInfo> propertyPropertyInfos = new Dictionary<string, System.Reflection.PropertyInfo>();

			ReflectionHelper.GetTypePropertyDic(obj.GetType(), ref propertyTypes, ref propertyPropertyInfos);

			// The kinds are tested in the same order as in ReadSettings, so each property is read
			// back the way it was written.
			foreach (string propertyName in propertyPropertyInfos.Keys)
			{
				if (IsSettingsListProperty(propertyTypes, propertyName))
				{
					WriteSettingsList(writer, propertyPropertyInfos[propertyName].GetValue(obj), propertyPropertyInfos[propertyName]);
				}
				else if (IsSettingsProperty(propertyTypes, propertyName))
				{
					WriteSettings(writer, propertyPropertyInfos[propertyName].GetValue(obj), propertyPropertyInfos[propertyName]);
				}
				else if (IsListProperty(propertyTypes, propertyName))
				{
					WriteList(writer, obj, propertyName, propertyTypes, propertyPropertyInfos);
				}
				else
				{
					WriteValue(writer, obj, propertyName, propertyPropertyInfos);
				}
			}

			if (property != null)
			{
				writer.WriteEndElement();
			} 
		}

		private static void WriteList(XmlWriter writer, object obj, string propertyName, Dictionary<string, Type> actionPropertyTypes, Dictionary<string, System.Reflection.PropertyInfo> actionPropertyInfos)
		{
            writer.WriteStartElement(propertyName);

			XmlSerializer serializer = new XmlSerializer(actionPropertyTypes[propertyName]);

			serializer.Serialize(writer, actionPropertyInfos[propertyName].GetValue(obj));

			writer.WriteEndElement();
        }

		private static void WriteValue(XmlWriter writer, object obj, string propertyName, Dictionary<string, System.Reflection.PropertyInfo> actionPropertyInfos)
		{
			string valueToWrite = ReflectionHelper.ValueToString(actionPropertyInfos[propertyName].GetValue(obj));

			if (StringComparer.OrdinalIgnoreCase.Compare(propertyName, "Password") == 0)
			{
				valueToWrite = Convert.ToBase64String(Encoding.Default.GetBytes(valueToWrite));
			}

			writer.WriteElementString(propertyName, valueToWrite);
		}

		/// <summary>
		/// A null list is omitted. Each entry becomes an Item element that carries its runtime type
		/// in a type attribute and holds the entry's properties directly inside it.
		/// </summary>
		private static void WriteSettingsList(XmlWriter writer, object obj, System.Reflection.PropertyInfo property)
		{
			if (obj == null)
				return;

			string settingsTypeName = obj.GetType().FullName;

			writer.WriteStartElement(property.Name);
			writer.WriteAttributeString("type", settingsTypeName);

			foreach (object s in (System.Collections.IList)obj)
			{
				string action = s.GetType().FullName;

				writer.WriteStartElement("Item");
				writer.WriteAttributeString("type", action);

				WriteSettings(writer, s, null);

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#endregion

        protected virtual void OnBeforeSerialize()
        {

        }

        protected virtual void OnAfterDeserialize()
        {

        }
        
        #region static methods

        /// <summary>
        /// The object is placed in a SettingsWrapper&lt;T&gt; and serialized as that type, and the
        /// resulting text is then reindented by FormatXml.
        /// </summary>
        public static string Serialize <T>(T settings) where  T : ISettings
        {
            SettingsWrapper<T> wrapper = new SettingsWrapper<T>();
            wrapper.Settings = settings;

            XmlSerializer serializer = new XmlSerializer(typeof(SettingsWrapper<T>));
            StringWriter textWriter = new StringWriter();

            XmlWriter x =XmlWriter.Create(textWriter);
            serializer.Serialize(x, wrapper);

            return FormatXml(textWriter.ToString());
        }

        /// <summary>
        /// XDocument.ToString indents the markup and drops the XML declaration, and text that fails
        /// to parse is returned unchanged.
        /// </summary>
        private static string FormatXml(string xml)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                return doc.ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        public static ISettings Deserialize(string savedSettings)
        {
            return Deserialize<ISettings>(savedSettings);
        }
        /// <summary>
        /// Null or whitespace input and any failure during deserialization both return null, so
        /// callers cannot tell bad text from no text.
        /// </summary>
        public static T Deserialize<T>(string savedSettings) where T : class, ISettings
        {
            if (string.IsNullOrWhiteSpace(savedSettings))
                return default(T);

            XmlRootAttribute root = new XmlRootAttribute();
            root.IsNullable = true;

            // Every occurrence of the first comma-delimited name is rewritten to the second before
            // parsing, so saved text that uses the first is read as if it used the second.
            savedSettings = savedSettings.Replace(", TelbeNix,", ", OBBENIX CLIB,");

            XmlSerializer serializer = new XmlSerializer(typeof(SettingsWrapper<T>), root);

            using (TextReader textReader = new StringReader(savedSettings))
            {
                try
                {
                    return (serializer.Deserialize(textReader) as SettingsWrapper<T>).Settings;
                }
                catch
                {
                    return default(T);
                }
            }
        }

        #endregion
    }
}
