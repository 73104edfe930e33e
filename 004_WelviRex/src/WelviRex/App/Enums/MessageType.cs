namespace WelviRex.App.Enums
{
	/// <summary>
	/// Тип сообщения
	/// </summary>
	public enum MessageType
	{
		/// <summary>
		/// Обычное сообщение
		/// </summary>
		Normal,

		/// <summary>
		/// Рекламное сообщение
		/// </summary>
		Advertisement,

		/// <summary>
		/// Сообщение-предупреждение
		/// </summary>
		Attention,

		/// <summary>
		/// Тревожное сообщение
		/// </summary>
		SOS,
		DriverNotification,
		DriverSOSMessage,
		OperatorMessage,
		Text,
		DESPATCH_PANIC,
		DESPATCH_TO_DRIVER,
		DRIVER_PANIC,
		REGULAR,
		CHAT_SOS
	}
}
