/*
 * Typed read-only view of a remote Waehrung record; LoadByID calls remote Lesen with the ID and
 * returns the Int16 status.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaWaehrung : AlibabaEnumerableObject
	{
		public AlibabaWaehrung(object _obj)
			: base(_obj)
		{
		}

		#region Properties

		public override string ObjectName { get { return "Waehrung"; } }
		/// <summary>
		/// Kurs is unboxed as Single, so a double coming from the remote side throws.
		/// </summary>
		public Single Kurs { get { return (Single)GetProperty("Kurs"); } }
		public string Konto { get { return (string)GetProperty("Konto"); } }
		public Int16 Einheit { get { return (Int16)GetProperty("Einheit"); } }
		public string ID { get { return (string)GetProperty("ID"); } }

		#endregion

		#region Methods
		public Int16 LoadByID(string _id)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { _id });
		}
		#endregion
	}
}
