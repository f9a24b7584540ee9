/*
 * Converts values to and from culture-invariant strings through type converters, lists a type's
 * writable properties that XML serialization does not ignore, and resolves type names to Type
 * objects. Resolution tries the name as given, then a generic name stripped of its argument's
 * assembly details, searching loaded assemblies and then their unloaded references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RenvaVex {
	/// <summary>
	/// Class with Static helper methods
	/// </summary>
	public static class ReflectionHelper {

		/// <summary>
		/// Null gives an empty string; otherwise the converter for the value's runtime type formats
		/// it without regard to the current culture.
		/// </summary>
		public static string ValueToString(object value) {
			if (value == null) {
				return string.Empty;
			}
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(value.GetType());
			return converter.ConvertToInvariantString(value);
		}

		/// <summary>
		/// Uses the converter of the requested type, so it reads back what ValueToString wrote for
		/// a value of that type.
		/// </summary>
		public static object StringToValue(string stringValue, Type valueType) {
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(valueType);
			return converter.ConvertFromInvariantString(stringValue);
		}

		public static void GetTypePropertyDic(Type type, ref Dictionary<string, Type> propertyTypeDic, ref Dictionary<string, PropertyInfo> propertyInfoDic) {
			System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.IgnoreCase);
			if (properties != null) {
				foreach (PropertyInfo propertyInfo in properties) {
					// Only properties with a setter and no XmlIgnore attribute are recorded;
					// same-named entries already in either dictionary are overwritten.
					if (propertyInfo.CanWrite && propertyInfo.CustomAttributes.Count(a => a.AttributeType.Equals(typeof(System.Xml.Serialization.XmlIgnoreAttribute))) == 0) {
						propertyTypeDic[propertyInfo.Name] = propertyInfo.PropertyType;
						propertyInfoDic[propertyInfo.Name] = propertyInfo;
					}
				}
			}
		}

		/// <summary>
		/// A null name yields the default, and so does a name that neither form can resolve.
		/// </summary>
		public static Type GetTypeFrom(string valueType, Type defaultType) {
			if (valueType == null) {
				return defaultType;
			}
			Type foundType = GetTypeFromCore(valueType);
			if (foundType != null) {
				return foundType;
			}
			foundType = GetTypeFromCore(GetSimpleTypeName(valueType));
			if (foundType != null) {
				return foundType;
			}
			return defaultType;
		}

		public static Type GetTypeFromCore(string valueType) {
			Type foundType = Type.GetType(valueType);
			if (foundType != null) {
				return foundType;
			}
			try {
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				foreach (Assembly assembly in assemblies) {
					foundType = assembly.GetType(valueType);
					if (foundType != null) {
						break;
					}
				}
				if (foundType != null) {
					return foundType;
				}
				// Tracks the assemblies already searched so each missing reference is loaded once;
				// only references of the originally loaded assemblies are walked, and load
				// failures are ignored.
				List<Assembly> assemblyList = assemblies.ToList();
				foreach (Assembly assembly in assemblies) {
					AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
					foreach (AssemblyName referencedAssemblyName in referencedAssemblies) {
						if (assemblyList.All(x => x.GetName().FullName != referencedAssemblyName.FullName)) {
							try {
								Assembly asm = Assembly.Load(referencedAssemblyName);
								foundType = asm.GetType(valueType);
								if (foundType != null) {
									return foundType;
								}
								assemblyList.Add(asm);
							} catch {}
						}
					}
				}
			} catch (Exception ex) {
				throw ex;
			}
			return foundType;
		}
		public static Regex simpleTypeNameRegEx = new Regex(@"[^[[]*\[\[[^,]*");

		/// <summary>
		/// Example: System.Collections.Generic.List`1[[System.String, mscorlib]] becomes
		/// System.Collections.Generic.List`1[[System.String]]; names without [[ come back
		/// unchanged.
		/// </summary>
		public static string GetSimpleTypeName(string typeName) {
			Match m = simpleTypeNameRegEx.Match(typeName);
			if (m.Success) {
				return m.Value + "]]";
			}
			return typeName;
		}
	}
}
