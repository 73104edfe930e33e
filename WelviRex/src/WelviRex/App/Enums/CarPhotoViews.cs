namespace WelviRex.App.Enums
{
	/// <summary>
	/// Виды фотографий автомобиля
	/// </summary>
	public enum CarPhotoViews
	{
		/// <summary>
		/// Вид сбоку
		/// </summary>
		SideView,

		/// <summary>
		/// Вид спереди
		/// </summary>
		FrontView,

		/// <summary>
		/// Салон
		/// </summary>
		CabinView,

		/// <summary>
		/// Свидетельство о регистрации: лицевая сторона
		/// </summary>
		RegCertFront,

		/// <summary>
		/// Свидетельство о регистрации: обратная сторона
		/// </summary>
		RegCertBack
	}
}
