namespace JalraRex
{
	/// <summary>
	/// A step of a chart of accounts migration (table MigrationAction, column action by name). The
	/// steps run from the highest value down: new items first, so that moves can target them, and
	/// deletions last, after the items below a deleted group were moved away.
	/// </summary>
	public enum MigrationAction
	{
		Delete,
		Change,
		Move,
		Insert
	}
}
