/*
 * Walks the records of one AlibabaEnumerableObject. The first MoveNext after construction or Reset
 * calls ReadFirst, and later ones call ReadNext. Current always returns the same wrapper, whose
 * fields reflect whichever record the last read loaded.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaObjectEnumerator
	{
		private AlibabaEnumerableObject Obj;
		private bool reset = false;

		public AlibabaObjectEnumerator( AlibabaEnumerableObject _obj )
		{
			Guid id = _obj.ID;

			Obj = _obj;

			Reset();
		}

		public void Reset()
		{
			reset = true;
		}

		public bool MoveFirst()
		{
			return Obj.ReadFirst();
		}

		/// <summary>
		/// Returns false once the underlying read reports no more records. A negative status throws
		/// from Read instead.
		/// </summary>
		public bool MoveNext()
		{
			if ( reset )
			{
				reset = false;
				return Obj.ReadFirst();
			}

			return Obj.ReadNext();
		}

		public AlibabaEnumerableObject Current
		{
			get
			{
				return Obj;
			}
		}
	}
}
