namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статус закрепления заказа за водителем
	/// </summary>
	public enum OrderAssignmentToDriverStt
	{
		/// <summary>
		/// закрепление отсутствует
		/// </summary>
		None,

		/// <summary>
		/// закрепление отклонено
		/// </summary>
		Rejected,

		/// <summary>
		/// установлен режим ожидания подтверждения
		/// </summary>
		Proposed,

		/// <summary>
		/// заказ закреплён за водителем
		/// </summary>
		Claimed
	}
}
