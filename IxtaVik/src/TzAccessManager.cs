using System;
using System.Linq;

namespace IxtaVik
{
	/// <summary>
	/// A screen or control whose use depends on the user's rights on its access areas.
	/// </summary>
	public interface ITzAccessItem
	{
		Enum[] ItemEnums { get; }
		bool Accessed { get; }
	}

	/// <summary>
	/// Answers whether the logged-in user may use an access item; AccessUpdated tells the items
	/// when the rights change (after login or when the rights are edited).
	/// </summary>
	public class TzAccessManager
	{
		public static readonly TzAccessManager Instance = new TzAccessManager();

		private Func<Enum, bool> check;

		public event NullEventHandler AccessUpdated;

		/// <summary>
		/// Sets the rights check of the current user (null: no restriction) and tells the items.
		/// </summary>
		public void Update(Func<Enum, bool> accessCheck)
		{
			check = accessCheck;
			NullEventHandler handler = AccessUpdated;
			if (handler != null)
				handler();
		}

		/// <summary>True when the user has access to every area of the item.</summary>
		public static bool Accessed(ITzAccessItem item)
		{
			Func<Enum, bool> accessCheck = Instance.check;
			return accessCheck == null || item.ItemEnums.All(accessCheck);
		}
	}
}
