namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды записей о клиентах
	/// </summary>
	public enum ClientStt
	{
		/// <summary>
		/// Активный
		/// </summary>
		Active = (int)PartnerStt.Active,

		/// <summary>
		/// Неактивный
		/// </summary>
		Inactive = (int)PartnerStt.Inactive,

		/// <summary>
		/// Под наблюдением
		/// </summary>
		BlacklistWarning,

		/// <summary>
		/// Заблокирован
		/// </summary>
		BlacklistForbidden
	}
}
