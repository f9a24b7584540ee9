namespace IxtaVik
{
	/// <summary>
	/// Тип параметров копирования бюджета
	/// </summary>
	public enum TzCopyBudgetKind
	{
		/// <summary>
		/// Zero is 0, so a default or unset value means Zero; NotCopy must be set explicitly.
		/// </summary>
		NotCopy = -1,
		Zero = 0,

		/// <summary>
		/// Совпадает с текущим балансом на заданную дату
		/// </summary>
		CurrentBalance = 1,

		/// <summary>
		/// Все бюджеты в текущей проводке
		/// </summary>
		CurrentBudget = 2
	}
}
