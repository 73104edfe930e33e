namespace WelviRex.App.Enums
{
	/// <summary>
	/// Тип улицы или населенного пункта
	/// </summary>
	public enum PlaceOrStreetTypes
	{
		/// <summary>
		/// Улица
		/// </summary>
		Street,

		/// <summary>
		/// Населенный пункт
		/// </summary>
		Place,

		/// <summary>
		/// Ссылка на другую улицу или населенный пункт
		/// </summary>
		Order
	}
}
