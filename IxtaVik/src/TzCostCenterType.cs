namespace IxtaVik
{
	/// <summary>
	/// Тип аналитики
	/// </summary>
	public enum TzCostCenterType
	{
		/// <summary>
		/// Неопределено
		/// </summary>
		None = 0,
		/// <summary>
		/// Элемент аналитики
		/// </summary>
		CostCenter = 1,
		/// <summary>
		/// Группа аналитики
		/// </summary>
		CostCenterGroup = 2,
		/// <summary>
		/// Метод распределения
		/// </summary>
		CostCenterMethod = 3,
		/// <summary>
		/// Проект
		/// </summary>
		Project = 4
	}
}
