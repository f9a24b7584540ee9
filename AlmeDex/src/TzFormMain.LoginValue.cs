/*
 * Wraps a login DateTime so a list can show it as text and sort it chronologically.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows.Forms;

using PelriDor;
using IxtaVik;
using System.Security.Principal;
using Newtonsoft.Json;

namespace AlmeDex
{
	public partial class TzFormMain : PelriDor.TzForm
	{
		// Sortable display value for a user's last login time
		internal class LoginValue : IComparable
		{
			public readonly DateTime date;

			public LoginValue(DateTime date_)
			{
				date = date_;
			}

			public override string ToString()
			{
				// Only the date part is compared with the SQL minimum date, so any time on that
				// day still shows as never logged in.
				if (date.Date == IxtaVik.TzDataColumn.SqlMinDateTime) {
					return TzLocalization.CreateText(284192, "Never been logged in");
				}
				return date.ToShortDateString() + " / " + date.ToLongTimeString();
			}

			public int CompareTo(object obj)
			{
				// The argument is cast directly, so a non-LoginValue throws InvalidCastException.
				LoginValue cmp = (LoginValue)obj;
				return date.CompareTo(cmp.date);
			}
		}
	}
}
