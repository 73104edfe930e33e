namespace WelviRex.App.Enums
{
	/// <summary>
	/// Виды таблиц заказов
	/// </summary>
	public enum OrderGridTypes
	{
		/// <summary>
		/// Активные
		/// </summary>
		Active,

		/// <summary>
		/// Выполняемые
		/// </summary>
		Running,

		/// <summary>
		/// Предварительные
		/// </summary>
		Preliminary,

		/// <summary>
		/// Архив
		/// </summary>
		Archive,

		/// <summary>
		/// Диспетчерские
		/// </summary>
		Dispatcher,

		/// <summary>
		/// Горячие
		/// </summary>
		Hot,

		/// <summary>
		/// Все
		/// </summary>
		All
	}
}
