/*
 * Typed read-only view of a remote Steuer record; LoadBySteuerID calls remote Lesen with the ID
 * and returns its status code unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaSteuer : AlibabaEnumerableObject
	{
		public AlibabaSteuer(object _obj)
			: base(_obj)
		{
		}

		#region Properties

		public override string ObjectName { get { return "Steuer"; } }
		public Boolean IstEingabeNetto { get { return (Boolean)GetProperty("IstEingabeNetto"); } }
		public string Konto { get { return (string)GetProperty("Konto"); } }
		/// <summary>
		/// Prozent and Quote unbox as Single, so the remote values must be boxed as floats.
		/// </summary>
		public Single Prozent { get { return ((Single)GetProperty("Prozent")); } }
		public Single Quote { get { return ((Single)GetProperty("Quote")); } }
		public string SteuerID { get { return (string)GetProperty("SteuerID"); } }

		#endregion

		#region Methods
		public Int16 LoadBySteuerID(string _id)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { _id });
		}
		#endregion
	}
}
