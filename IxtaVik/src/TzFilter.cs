using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxtaVik
{
	/// <summary>
	/// A set of enum members (fields of filter enums, tables, ...): which columns a row exports,
	/// which tables a job covers. "|" adds members, "^" toggles them (removes one that is in).
	/// </summary>
	public class TzFilter : IEnumerable<Enum>
	{
		private readonly List<Enum> items = new List<Enum>();
		private readonly Type enumType;
		private bool locked;

		/// <summary>A new empty filter.</summary>
		public static TzFilter EmptyFilter
		{
			get { return new TzFilter(); }
		}

		public TzFilter()
		{
		}

		/// <summary>A new empty filter of the same enum type.</summary>
		public TzFilter Empty
		{
			get { return new TzFilter(enumType); }
		}

		/// <summary>An empty filter for the members of an enum type (All gives them all).</summary>
		public TzFilter(Type enumType)
		{
			this.enumType = enumType;
		}

		public TzFilter(TzFilter filter)
		{
			if (filter != null)
			{
				enumType = filter.enumType;
				items.AddRange(filter.items);
			}
		}

		/// <summary>
		/// Every member of the filter's enum types.
		/// </summary>
		public TzFilter All
		{
			get
			{
				TzFilter all = new TzFilter(enumType);
				IEnumerable<Type> types = items.Select(e => e.GetType());
				if (enumType != null)
					types = types.Concat(new Type[] { enumType });
				foreach (Type type in types.Distinct())
					foreach (Enum value in TzAttributProvider.GetEnums(type))
						all.Add(value);
				return all;
			}
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool Contains(Enum value)
		{
			return items.Contains(value);
		}

		internal void Clear()
		{
			CheckUnlocked();
			items.Clear();
		}

		internal void Add(Enum value)
		{
			CheckUnlocked();
			if (value != null && !items.Contains(value))
				items.Add(value);
		}

		/// <summary>Makes the filter read-only: it can no longer be changed in place (| and ^ give new filters).</summary>
		public void Lock()
		{
			locked = true;
		}

		private void CheckUnlocked()
		{
			if (locked)
				throw new InvalidOperationException("The filter is locked.");
		}

		/// <summary>
		/// The filter as text ("Type.member" separated by ";"), and back.
		/// </summary>
		public string String
		{
			get { return string.Join(";", items.Select(e => e.GetType().FullName + "." + e)); }
			set
			{
				Clear();
				if (string.IsNullOrEmpty(value))
					return;
				foreach (string item in value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int dot = item.LastIndexOf('.');
					Type type = dot < 0 ? null : typeof(TzFilter).Assembly.GetType(item.Substring(0, dot));
					if (type != null && type.IsEnum && Enum.IsDefined(type, item.Substring(dot + 1)))
						Add((Enum)Enum.Parse(type, item.Substring(dot + 1)));
				}
			}
		}

		/// <summary>
		/// The filter of one member (dbm.SelFlt = TzAccountFilter.Code); a member named All stands
		/// for every member of its enum (of its table), one named Empty or None for none. Members joined with | on
		/// the enum itself are split into their members for a [Flags] enum, else refused.
		/// </summary>
		public static implicit operator TzFilter(Enum value)
		{
			Type type = value.GetType();
			TzFilter filter = new TzFilter(type);
			// All of an enum that is no table's filter (TzReportDefFilter, TzPaymentSelFilter) is every column of the manager's table.
			if (IsMember(value, "All"))
				return TzAttributProvider.GetSetupTable(type) == null ? TzSelectionFilter.All : filter.All;
			if (!Enum.IsDefined(type, value))
			{
				if (!type.IsDefined(typeof(FlagsAttribute), false))
					throw new ArgumentException("Not a member of " + type.Name + " (members joined by | on an enum that is no [Flags] enum): " + value, "value");
				ulong bits = Bits(value);
				foreach (Enum member in Enum.GetValues(type))
				{
					ulong memberBits = Bits(member);
					if (memberBits != 0 && (bits & memberBits) == memberBits && !filter.Contains(member))
						filter.Add(member);
				}
				return filter;
			}
			if (!IsMember(value, "Empty") && !IsMember(value, "None"))
				filter.Add(value);
			return filter;
		}

		private static ulong Bits(Enum value)
		{
			return Type.GetTypeCode(value.GetType()) == TypeCode.UInt64 ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value));
		}

		/// <summary>A member named All, Empty or None that is no other member's spelling: it marks a set, no column.</summary>
		internal static bool IsMarker(Enum value)
		{
			return markers.GetOrAdd(value, v => new[] { "All", "Empty", "None" }.Contains(v.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
				.First(f => v.Equals(f.GetValue(null))).Name, StringComparer.OrdinalIgnoreCase));
		}

		private static readonly System.Collections.Concurrent.ConcurrentDictionary<Enum, bool> markers = new System.Collections.Concurrent.ConcurrentDictionary<Enum, bool>();

		private static bool IsMember(Enum value, string name)
		{
			Type type = value.GetType();
			return Enum.GetNames(type).Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase) && value.Equals(Enum.Parse(type, n)));
		}

		/// <summary>Adds a member as its own filter takes it: one named All adds every member, Empty or None none.</summary>
		public static TzFilter operator |(TzFilter filter, Enum value)
		{
			return filter | (value == null ? null : (TzFilter)value);
		}

		public static TzFilter operator |(TzFilter filter, TzFilter other)
		{
			TzFilter result = new TzFilter(filter);
			if (other != null)
				foreach (Enum value in other.items)
					result.Add(value);
			return result;
		}

		public static TzFilter operator ^(TzFilter filter, Enum value)
		{
			TzFilter result = new TzFilter(filter);
			if (!result.items.Remove(value))
				result.Add(value);
			return result;
		}

		public static TzFilter operator ^(TzFilter filter, TzFilter other)
		{
			TzFilter result = new TzFilter(filter);
			if (other != null)
				foreach (Enum value in other.items)
					if (!result.items.Remove(value))
						result.Add(value);
			return result;
		}

		public IEnumerator<Enum> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
