namespace IxtaVik
{
	/// <summary>
	/// The account types by their number in the data (accTypeFID): 1 asset, 2 liability,
	/// 3 revenue, 4 expense, under the several names the code uses. A type compares with an int
	/// as its number and gives it by IntValue().
	/// </summary>
	public sealed class TzAccountType
	{
		public static readonly TzAccountType Account = new TzAccountType(0);
		public static readonly TzAccountType Asset = new TzAccountType(1);
		public static readonly TzAccountType Assets = Asset;
		public static readonly TzAccountType tz_Asset = Asset;
		public static readonly TzAccountType Liability = new TzAccountType(2);
		public static readonly TzAccountType Liabilities = Liability;
		public static readonly TzAccountType Passive = Liability;
		public static readonly TzAccountType Credit = Liability;
		public static readonly TzAccountType AccPayable = Liability;
		public static readonly TzAccountType tz_Liability = Liability;
		public static readonly TzAccountType Revenue = new TzAccountType(3);
		public static readonly TzAccountType Income = Revenue;
		public static readonly TzAccountType Profit = Revenue;
		public static readonly TzAccountType Expense = new TzAccountType(4);
		public static readonly TzAccountType Cost = Expense;
		public static readonly TzAccountType Loss = Expense;

		private readonly int value;

		private TzAccountType(int value)
		{
			this.value = value;
		}

		public int IntValue()
		{
			return value;
		}

		public static implicit operator int(TzAccountType type)
		{
			return type.value;
		}
	}
}
