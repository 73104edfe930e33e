namespace WelviRex.App.Enums
{
	/// <summary>
	/// События в работе с заказом
	/// </summary>
	public enum OrderEvents
	{
		/// <summary>
		/// Регистрация нового заказа
		/// </summary>
		Create,

		/// <summary>
		/// Изменение заказа
		/// </summary>
		Change,

		/// <summary>
		/// Закрытие заказа
		/// </summary>
		Closure,

		/// <summary>
		/// Восстановление заказа из отмены
		/// </summary>
		Restore,

		/// <summary>
		/// закрепление водителя за заказом
		/// </summary>
		DriverAppointment,

		/// <summary>
		/// отстранение водителя от заказа
		/// </summary>
		DriverDisappointment,

		/// <summary>
		/// Сброс таймингов по заказу
		/// </summary>
		TimeReset,

		/// <summary>
		/// модификация заказа
		/// </summary>
		Modify,

		/// <summary>
		/// модификация заказа в архиве
		/// </summary>
		ModifyArchived,

		/// <summary>
		/// Начало обработки заказа на бирже заказов
		/// </summary>
		XchgProcessing,

		/// <summary>
		/// Переход на биржу заказов в обработанном виде (заказ заказан)
		/// </summary>
		XchgTaken,

		/// <summary>
		/// Возврат (закрытие) заказа от биржи
		/// </summary>
		XchgRecovered,

		/// <summary>
		/// Поступило сообщение из биржи заказов
		/// </summary>
		XchgMessage,

		/// <summary>
		/// Примечание к заказу было изменено
		/// </summary>
		NoteChanged,

		/// <summary>
		/// По заказу была сделано оплата
		/// </summary>
		PaymentDone,

		/// <summary>
		/// В заказе был изменен диспетчер
		/// </summary>
		DispatcherChange,

		/// <summary>
		/// Водитель отказался от принятия заказа (Только при закреплении режиме приглашения)
		/// </summary>
		DriverRejection,

		/// <summary>
		/// Установка точного времени к заказу
		/// </summary>
		StartTimeDefined,

		/// <summary>
		/// У водителя недостаточно разрешающих сборов для работы в данном заказе 
		/// </summary>
		DriverCanNotPerformOrder,


		/// <summary>
		/// На балансе водителя недостаточно средств для работы в данном заказе 
		/// </summary>
		DriverBalanceIsTooLow,

		/// <summary>
		/// Водитель не принимает банковские карты
		/// </summary>
		DriverNotAcceptBankCard,

		/// <summary>
		/// Отношения клиент-водитель отсутствуют
		/// </summary>
		DriverClientDisabled,

		/// <summary>
		/// Отношения водитель-клиент отсутствуют
		/// </summary>
		ClientDriverDisabled,

		/// <summary>
		/// Водитель был оповещен о предложенном к выполнению заказе
		/// </summary>
		DriverNotifiedAboutProposedOrder,

		/// <summary>
		/// Водитель был оповещен о назначении на заказ
		/// </summary>
		DriverNotifiedAboutClaimedOrder,

		/// <summary>
		/// Водитель отказался от предложенного к выполнению заказа
		/// </summary>
		DriverRejectsProposedOrder,

		/// <summary>
		/// Водитель отказался от назначенного заказа
		/// </summary>
		DriverRejectsClaimedOrder,

		/// <summary>
		/// Истёк срок ожидания ответа водителя на предложенный заказ
		/// </summary>
		DriverTimedOutProposedOrder,

		/// <summary>
		/// Истёк срок ожидания ответа водителя на назначенный заказ
		/// </summary>
		DriverTimedOutClaimedOrder,

		/// <summary>
		/// Вышел из приложения
		/// </summary>
		ApplicationExited,

		/// <summary>
		/// Приложение закрылось
		/// </summary>
		ApplicationClosed,

		/// <summary>
		/// GPS выключили
		/// </summary>
		GpsTurnedOff,

		/// <summary>
		/// Перевод таксометра в режим ручного управления
		/// </summary>
		SwitchToTaximeter,

		/// <summary>
		/// Отмена ручного управления таксометра
		/// </summary>
		CancellationTaximeter,

		/// <summary>
		/// Зашел в приложение
		/// </summary>
		ApplicationOpened,

		/// <summary>
		/// Отправить SMS сообщение клиенту
		/// </summary>
		SendSMSToClient,

		/// <summary>
		/// Отправить SMS сообщение водителю
		/// </summary>
		SendSMSToDriver,

		/// <summary>
		/// Отправить звуковое сообщение водителю
		/// </summary>
		SendVoiceMessage,

        /// <summary>
        /// Отправить push-сообщение водителю
        /// </summary>
        SendPushMessage,
        Closed = Closure,
        Canceling = Closure,
        Completed = Closure
    }
}
