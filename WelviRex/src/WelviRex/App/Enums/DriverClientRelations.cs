namespace WelviRex.App.Enums
{
	/// <summary>
	/// Disabled is 0, so a default value means the relation is off.
	/// </summary>
	public enum DriverClientRelations
	{
		/// <summary>
		/// Отношение отключено
		/// </summary>
		Disabled,

		/// <summary>
		/// Нежелательные для водителя клиенты
		/// </summary>
		Unwanted,

		/// <summary>
		/// Желательные для водителя клиенты
		/// </summary>
		Preferable,
		Friend,
		Pilgrim,
		Relative,
		APPROVED = Preferable
	}
}
