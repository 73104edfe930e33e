namespace WelviRex.App.Enums
{
	/// <summary>
	/// Действия программы после события
	/// </summary>
	public enum OrderEventProgramActions
	{
		/// <summary>
		/// Запрос о следующем статусе заказа
		/// </summary>
		NextOrderStatusRequest,

		/// <summary>
		/// Статус заказа установлен
		/// </summary>
		OrderStatusEstablished,

		/// <summary>
		/// Статус заказа ожидает дополнительную информацию
		/// </summary>
		OrderIsWaitingInStatus,

		/// <summary>
		/// попытаться отправить SMS-сообщение водителю о закреплении заказа
		/// </summary>
		SendSMSToDriver,

		/// <summary>
		/// назначен водитель которому нужно отправить сообщение
		/// </summary>
		OrderDriverSelected,

		/// <summary>
		/// попытаться отправить SMS-сообщение по заказу клиенту
		/// </summary>
		SendSMSToClient,

		/// <summary>
		/// водитель с задержкой зарегистрирован на заказ
		/// </summary>
		DriverIsLate,

		/// <summary>
		/// выполнить прогноз параметров выполнения заказа
		/// </summary>
		OrderEstimate,

		/// <summary>
		/// оценка водителя в связи с принятием заказа
		/// </summary>
		OrderDriverRatingSet,

		/// <summary>
		/// фиксирование оплачиваемого времени регистрации собственного заказа
		/// </summary>
		DriverRegisterOwnOrder,

		/// <summary>
		/// Закрытие собственного заказа водителя
		/// </summary>
		DriverCloseOwnOrder,

		/// <summary>
		/// Проверка обратной связи от внешних сервисов
		/// </summary>
		OrderExternStatusCheck,

		/// <summary>
		/// передать заказ на биржу
		/// </summary>
		OrderSendToXchg,

		/// <summary>
		/// отослать команду на АТС
		/// </summary>
		OrderPBXCommand,

		/// <summary>
		/// отстранение водителя от заказа
		/// </summary>
		DriverDisappointFromOrder,

		/// <summary>
		/// Возврат заказа в домашнее состояние
		/// </summary>
		OrderToHomeState,

		/// <summary>
		/// зарегистрировать вызов определённой задачи по состоянию заказа в планировщике
		/// </summary>
		OrderScheduledEvent,

		/// <summary>
		/// вызов АТС по заказу
		/// </summary>
		OrderPBXInvoke,

		/// <summary>
		/// Установить признак изменения на сумму заказа
		/// </summary>
		DriverUpdatePayment,

		/// <summary>
		/// Вышел из приложения
		/// </summary>
		DriverApplicationExited,

		/// <summary>
		/// Перевести заказ в режим ручного управления расчётом
		/// </summary>
		OrderSwitchToTaximeter,

		/// <summary>
		/// Начат процесс выполнения предварительного заказа
		/// </summary>
		PreorderExecutionStarted,

		/// <summary>
		/// Наступило время, в которое нужно сообщить водителю о клиенте
		/// </summary>
		OrderTimeCome,

		/// <summary>
		/// Вход в приложение
		/// </summary>
		DriverApplicationOpened,

		/// <summary>
		/// Закрыть заказ убранный под водителя и выполненный по таксометру
		/// </summary>
		DriverCloseAssignedOrder,

		/// <summary>
		/// Определить статус, в котором следует оставить заказ по времени
		/// </summary>
		OrderStatusEstimate,

		/// <summary>
		/// Предварительная оценка состоимости заказа
		/// </summary>
		PreliminaryOrderEstimate,

		/// <summary>
		/// Подтверждение водителя по заказу получено с опозданием
		/// </summary>
		OrderDriverConfirmationReceivedTardily
	}
}
