namespace IxtaVik
{
	/// <summary>
	/// Тип узла конфигурации запроса
	/// </summary>
	public enum TzConfigNodeType
	{
		/// <summary>
		/// Неизвестный тип
		/// </summary>
		None = 0,

		/// <summary>
		/// Папка. Если папка выбрана в качества фильтра - рекурсивный спиоск элементов типа отчет и фильтров этой папки
		/// </summary>
		Folder = 1,

		/// <summary>
		/// Отчет
		/// </summary>
		Item = 2,

		/// <summary>
		/// Фильтр
		/// </summary>
		Filter = 3
	}
}
