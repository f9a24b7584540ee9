/*
 * Wraps a bank record and reads each field by name through the inherited GetProperty; only the
 * IBAN getter guards against a missing field.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaBank : AlibabaEnumerableObject
	{
		#region Constructor
		public AlibabaBank(object _obj)
			: base(_obj)
		{
		}
		#endregion

		#region AlibabaBank properties

		public string BankNr { get { return (string)GetProperty("BankNr"); } }

		public override string ObjectName { get { return "Bank"; } }
		public string BankId { get { return (string)GetProperty("BankId"); } }
		public string BankKonto { get { return (string)GetProperty("BankKonto"); } }
		/// <summary>
		/// Starts true and turns false for good on this instance after the first failed IBAN read.
		/// </summary>
		bool isIbanExist = true;
		public string iban
		{
			get
			{
				// Example: the first read throws, the flag flips, and every later read returns
				// empty without calling GetProperty again.
				if (isIbanExist)
				{
					try
					{
						return (string)GetProperty("iban");
					}
					catch (System.Threading.ThreadAbortException)
					{
						throw;
					}
					catch   // The property may be missing; remember that in "isIbanExist" to avoid unnecessary proxy calls.
					{
						isIbanExist = false;
						return String.Empty;
					}
				}
				else
				{
					return String.Empty;
				}
			}
		}
		public string KontoNr { get { return (string)GetProperty("KontoNr"); } }
		public Int16 Typ { get { return (Int16)GetProperty("Typ"); } }
		#endregion

	}
}
