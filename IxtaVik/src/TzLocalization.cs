using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace IxtaVik
{
	/// <summary>
	/// One localized text: its id, the text and the tooltip (stored as the text's comment).
	/// </summary>
	public class TzLocalizationInfo
	{
		public int ID { get; private set; }
		public string Text { get; private set; }
		public string ToolTip { get; private set; }

		public TzLocalizationInfo(int id, string text, string toolTip)
		{
			ID = id;
			Text = text;
			ToolTip = toolTip;
		}
	}

	public class TzLocalizationLanguage
	{
		public int ID { get; private set; }
		public string Name { get; private set; }
		public string Version { get; private set; }

		public TzLocalizationLanguage(int id, string name, string version)
		{
			ID = id;
			Name = name;
			Version = version;
		}
	}

	/// <summary>
	/// An object whose texts are localized (TzLocalizationEventHadler hands one on).
	/// </summary>
	public interface ITzLocalization
	{
	}

	/// <summary>
	/// The event data of TzLocalizeStringEventHandler.
	/// </summary>
	public class TzLocalizeEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The texts of the current language by text id. A text that is not loaded falls back to the
	/// default text the caller passes; "{x}" in a text stands for a line break.
	/// </summary>
	public static class TzLocalization
	{
		private static readonly object sync = new object();
		private static Dictionary<int, TzLocalizationInfo> texts = new Dictionary<int, TzLocalizationInfo>();

		public static TzLocalizationLanguage CurrentLanguage { get; set; }

		/// <summary>
		/// Loads the texts of a language from the localization shipped with the program (its
		/// "Localization" table). Without one the default texts are used.
		/// </summary>
		public static void Load(string language)
		{
			lock (sync)
			{
				texts = new Dictionary<int, TzLocalizationInfo>();
				CurrentLanguage = new TzLocalizationLanguage(-1, string.IsNullOrEmpty(language) ? "English" : language, TzUtils.GetFileVersion());
			}
			TzXMLFile file = string.IsNullOrEmpty(language) ? null
				: new TzLocalizationFiles().Files.Find(f => TzIxtaVikHelper.EqualNoCase(f.Name, language));
			if (file == null)
				return;
			using (DataSet ds = new DataSet())
			{
				ds.ReadXml(file.FilePath, XmlReadMode.Auto);
				if (ds.Tables.Contains(TzTableProvider.Instance.GetTableName(TzTable.Localization)))
					ImportLocalizations(new TzDataTable(TzTable.Localization, ds));
			}
		}

		private static void Add(Dictionary<int, TzLocalizationInfo> dict, TzLocalizationInfo info)
		{
			if (!string.IsNullOrEmpty(info.Text) || !string.IsNullOrEmpty(info.ToolTip))
				dict[info.ID] = info;
		}

		/// <summary>
		/// Stores (or replaces) one text of the current language.
		/// </summary>
		public static void SetLocalization(TzLocalizationInfo info)
		{
			lock (sync)
				Add(texts, info);
		}

		/// <summary>
		/// Stores the texts of a Localization table (StringID, StringContent, StringComment).
		/// </summary>
		public static void ImportLocalizations(TzDataTable table)
		{
			lock (sync)
				foreach (TzDataRow row in table.Rows)
					Add(texts, new TzLocalizationInfo(row[TzLocalizationFilter.StringID].IntValue,
						row[TzLocalizationFilter.StringContent].StringValue, row[TzLocalizationFilter.StringComment].StringValue));
		}

		/// <summary>
		/// The loaded text of an id, or an empty one.
		/// </summary>
		public static TzLocalizationInfo GetLocalization(int textId)
		{
			TzLocalizationInfo info;
			lock (sync)
				if (texts.TryGetValue(textId, out info))
					return info;
			return new TzLocalizationInfo(textId, string.Empty, string.Empty);
		}

		public static string CreateText(int textId, string defaultText, params object[] args)
		{
			string text = GetLocalization(textId).Text;
			return Format(string.IsNullOrEmpty(text) ? defaultText : text, args);
		}

		public static string CreateText(Enum textId, string defaultText, params object[] args)
		{
			return CreateText(Convert.ToInt32(textId), defaultText, args);
		}

		public static string CreateToolTipText(int textId, string defaultText, params object[] args)
		{
			string text = GetLocalization(textId).ToolTip;
			return Format(string.IsNullOrEmpty(text) ? defaultText : text, args);
		}

		/// <summary>
		/// Formats a text: "{x}" becomes a line break, enum arguments become their localized text.
		/// </summary>
		public static string Format(string format, params object[] args)
		{
			if (format == null)
				return string.Empty;
			format = format.Replace("{x}", Environment.NewLine);
			if (args == null || args.Length == 0)
				return format;
			object[] values = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
				values[i] = args[i] is Enum ? GetEnumText((Enum)args[i]) : args[i];
			return string.Format(format, values);
		}

		public static string GetEnumText(this Enum value)
		{
			bool localized;
			return GetEnumText(value, out localized);
		}

		/// <summary>
		/// The localized text of an enum member from its TzLocalization attribute (the loaded text of
		/// its id, else the attribute's text); without one, the member name with its words split.
		/// </summary>
		/// <param name="localized">whether the member carries a text.</param>
		public static string GetEnumText(Enum value, out bool localized)
		{
			localized = false;
			if (value == null)
				return string.Empty;
			TzLocalizationAttribute attr = TzAttributProvider.GetLocalizationAttribute(value);
			if (attr != null)
			{
				localized = true;
				string text = GetLocalization(attr.LocalizationID).Text;
				return string.IsNullOrEmpty(text) ? attr.Text : text;
			}
			return Regex.Replace(TzAttributProvider.GetName(value).Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
		}
	}
}
