using System;
using System.Collections.Generic;

namespace IxtaVik
{
	/// <summary>
	/// The settings of the DocuWare URL integration and the link they make: the web client's
	/// integration address with the action, the login, the file cabinet and a query of one
	/// DocuWare field for the value of an application field; with a passphrase the parameters
	/// travel encrypted. The settings are kept as one text (Save/Load).
	/// </summary>
	public class TzDWIntegrationManagerBase
	{
		/// <summary>The application field whose value is searched.</summary>
		protected TzDWControl field;

		public string Name { get; set; }
		/// <summary>The DocuWare platform address, e.g. http://server/DocuWare/Platform.</summary>
		public string ServerUrl { get; set; }
		public string FileCabinetID { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Passphrase { get; set; }
		/// <summary>The DocuWare field the value is searched in.</summary>
		public string SearchField { get; set; }
		public TzDWIntegratorAction Action { get; set; }
		public string SearchFieldValue { get; set; }

		public TzDWControl Field
		{
			get { return field; }
			set { field = value; }
		}

		public bool IsLicensed
		{
			get { return TzLicenseManager.IsLicensed(TzLicenseItemType.DMS); }
		}

		public bool IsValid
		{
			get
			{
				return Uri.IsWellFormedUriString(ServerUrl ?? string.Empty, UriKind.Absolute) && !string.IsNullOrEmpty(FileCabinetID)
					&& !string.IsNullOrEmpty(SearchField) && !string.IsNullOrEmpty(SearchFieldValue);
			}
		}

		/// <summary>The integration link for SearchFieldValue.</summary>
		public string Generate()
		{
			List<DocuwareUrlParameter> parameters = new List<DocuwareUrlParameter>();
			parameters.Add(new DocuwareActionUrlParameter(Action));
			if (!string.IsNullOrEmpty(UserName))
				parameters.Add(new DocuwareCredentialUrlParameter(UserName, Password));
			parameters.Add(new DocuwareFileCabinetUrlParameter(FileCabinetID));
			parameters.Add(new DocuwareQueryUrlParameter("[" + SearchField + "]=\"" + SearchFieldValue + "\""));
			string query = string.Join("&", parameters);
			if (!string.IsNullOrEmpty(Passphrase))
				query = new DocuwareEncrytedUrlParameter(query, Passphrase).ToString();
			return ServerUrl.TrimEnd('/') + "/WebClient/Integration?" + query;
		}

		/// <summary>The settings as one text (key=value pairs, escaped, joined by '&amp;').</summary>
		public string Save()
		{
			string[] values = { Name, ServerUrl, FileCabinetID, UserName, Password, Passphrase, SearchField, Action.ToString(), field.ToString() };
			return string.Join("&", Array.ConvertAll(values, v => Uri.EscapeDataString(v ?? string.Empty)));
		}

		/// <summary>Takes the settings of Save's text; an empty or foreign text resets them.</summary>
		public void Load(string settings)
		{
			string[] values = Array.ConvertAll((settings ?? string.Empty).Split('&'), Uri.UnescapeDataString);
			if (values.Length != 9)
				values = new string[9];
			Name = values[0];
			ServerUrl = values[1];
			FileCabinetID = values[2];
			UserName = values[3];
			Password = values[4];
			Passphrase = values[5];
			SearchField = values[6];
			TzDWIntegratorAction action;
			Action = Enum.TryParse(values[7], out action) ? action : TzDWIntegratorAction.OPEN;
			TzDWControl control;
			field = Enum.TryParse(values[8], out control) ? control : default(TzDWControl);
		}
	}
}
