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
		OperatorMessage,
		DESPATCH_PANIC,
		DriverSOSMessage = SOS,
		Text = Normal,
		DESPATCH_TO_DRIVER = OperatorMessage,
		DRIVER_PANIC = SOS,
		REGULAR = Normal,
		CHAT_SOS = SOS
	}
}
