/*
 * Immutable pair of an integer id and a name. AlibabaMandant.GetCoas builds one for each kplan
 * section of the header file that has a non-empty description, and ToString prints both values.
 */
using System;

namespace ATM
{
	public class AlibabaCoa
	{
		private int     id;
		private string  name;

		public AlibabaCoa( int _id, string _name )
		{
			id      = _id;
			name    = _name;
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		public String Name
		{
			get
			{
				return name;
			}
		}

		public override String ToString()
		{
			return "AlibabaCoa[id=" + id + ", name=" + name + "]";
		}
	}
}
