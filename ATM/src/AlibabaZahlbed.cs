/*
 * Typed view of a remote Zahlbed record whose numbered fields are read by methods that append an
 * index to a base field name.
 */
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaZahlbed : AlibabaEnumerableObject
	{
		public AlibabaZahlbed(object _obj)
			: base(_obj)
		{
		}

		#region Properties
		public string ID { get { return (string)GetProperty("ID"); } }

		public override string ObjectName { get { return "Zahlbed"; } }

		public decimal LimitMahn { get { return (decimal)GetProperty("LimitMahn"); } }

		public decimal MahnGebuer(int _n)
		{
			// Example: MahnGebuer(2) reads the field MahnGebuer2. The index is not range-checked
			// here, and the same naming applies to MahnTage, Skonto and Tage.
			return (decimal)GetProperty("MahnGebuer" + _n.ToString());
		}

		public short MahnTage(int _n)
		{
			return (short)GetProperty("MahnTage" + _n.ToString());
		}

		public float Skonto(int _n)
		{
			return (float)GetProperty("Skonto" + _n.ToString());
		}

		public short Tage(int _n)
		{
			return (short)GetProperty("Tage" + _n.ToString());
		}

		public short TageNetto { get { return (short)GetProperty("TageNetto"); } }

		public string Text { get { return (string)GetProperty("Text"); } }

		#endregion


	}
}
