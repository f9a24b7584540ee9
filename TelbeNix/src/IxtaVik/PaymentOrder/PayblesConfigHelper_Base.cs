/*
 * Converts payment order settings to and from a string with a custom serializer, and gives payable
 * order formats a shared abstract base. The base's public members Sendable, SingleDate,
 * DefaultFilePath, Encoding and ResetDefault each forward to a protected or virtual hook.
 * Subclasses must supply the file path and encoding. They may override the other hooks, which
 * default to false or do nothing. OrderType has no usable default and throws unless a subclass
 * overrides it.
 */
using System;
using System.Text;
using PelriDor;
using IxtaVik;

namespace IxtaVik.PaymentOrder
{
    public class PaymentOrderSettingsManager
    {
		/// <summary>
		/// The "as" cast makes this return null, not throw, when the deserialized object is not an
		/// IPaymentOrderSettings.
		/// </summary>
		public static IPaymentOrderSettings SettingsFromString(string settings)
		{
			LanviRa.CustomSerializer custSerializer = new LanviRa.CustomSerializer();
			object settingsObj = custSerializer.Deserialize(settings);
			return settingsObj as IPaymentOrderSettings;
		}

		public static string SettingsToString(IPaymentOrderSettings settings)
		{
			LanviRa.CustomSerializer custSerializer = new LanviRa.CustomSerializer();
			return custSerializer.Serialize(settings);
		}
    }

	public abstract class PayblesOrderSettings : IPaymentOrderSettings
	{
		public bool CombineRoterES { get; set; }
		public bool CombineFremdwahrung { get; set; }

		public bool CombineIBAN { get; set; }

		public PayblesOrderSettings()
		{
			CombineRoterES = false;
			CombineFremdwahrung = false;
			CombineIBAN = false;
		}

		public bool Sendable
		{
			get { return this.OnGetSendable(); }
		}

		public virtual TzReportType ReportType
		{
			get { return TzReportType.rtUNDEFINED; }
		}

		/// <summary>
		/// The base getter throws, so every concrete subclass must override OrderType before
		/// anything reads it.
		/// </summary>
		public virtual TzPaymentOrderType OrderType
		{
			get { throw new Exception("PayblesOrderSettings.OrderType get"); }
		}

		public bool SingleDate
		{
			get { return this.OnGetSingleDate(); }
		}

		public string DefaultFilePath
		{
			get { return this.OnGetDefaultFilePath(); }
		}
		

		public System.Text.Encoding Encoding
		{
			get { return this.OnGetEncoding(); }
		}

		public void ResetDefault()
		{
			this.OnResetDefault();
		}
		
		protected virtual bool OnGetSendable()
		{
			return false;
		}

		protected virtual bool OnGetSingleDate()
		{
			return false;
		}

		/// <summary>
		/// This is public and virtual, unlike the other hooks, so callers can reach it directly as
		/// well as through ResetDefault. The base does nothing here.
		/// </summary>
		public virtual void OnResetDefault()
		{
		}

		protected abstract string OnGetDefaultFilePath();
		protected abstract Encoding OnGetEncoding();
}

}
