namespace WelviRex.App.Enums
{
	/// <summary>
	/// Функции, указанные по правам пользователя
	/// </summary>
	public enum UserRightsFunctions
	{
		/// <summary>
		/// редактирование примечания в статусах заказов
		/// </summary>
		OrdNoteEdit,

		/// <summary>
		/// работа с телефоном: звонки и отправка SMS-сообщений
		/// </summary>
		OrdCallAndSMS,

		/// <summary>
		/// возможность назначать водителей на заказы
		/// </summary>
		OrdAppointionDriver,

		/// <summary>
		/// возможность ставить водителя на стоп и снимать его с такой позиции
		/// </summary>
		DrvSetToStop,

		/// <summary>
		/// возможность ставить водителя на стоп, если у него есть взятый или назначенный к выполнению заказ
		/// </summary>
		DrvSetToStopAnOrder,

		/// <summary>
		/// возможность регистрация авто на смене по идентификатору водителя
		/// </summary>
		DrvSetToShift,

		/// <summary>
		/// возможность ставить водителя на обед и снимать его с этого режима
		/// </summary>
		DrvSetToWork,

		/// <summary>
		/// возможность изменения общих настроек хода работы водителя в этом регионе
		/// </summary>
		DrvModifySettings,

		/// <summary>
		/// возможность видеть журнал сообщений по водителю
		/// </summary>
		DrvShowPrivateChat,

		/// <summary>
		/// болталка: возможность начинать работу со списками работающих водителей (формировать, просматривать) и отправлять SMS-сообщения
		/// </summary>
		DrvSendSMS,

		/// <summary>
		/// возможность изменения рейтинга водителя
		/// </summary>
		DrvRatingModification
	}
}
