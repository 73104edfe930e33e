namespace WelviRex.App.Enums
{
	/// <summary>
	/// Разделы, к которым предоставлен доступ
	/// </summary>
	public enum UserRightsParts
	{
		/// <summary>
		/// Реестр: Провайдеры
		/// </summary>
		RstProviders,

		/// <summary>
		/// Реестр: Марки и модели автомобилей
		/// </summary>
		RstCarMakersModels,

		/// <summary>
		/// Реестр: Цвета автомобилей
		/// </summary>
		RstCarColors,

		/// <summary>
		/// Реестр: Тарифы
		/// </summary>
		RstTariffs,

		/// <summary>
		/// Реестр: Тарифы водителей
		/// </summary>
		RstDriverTariffs,

		/// <summary>
		/// Реестр: Типы единовременных штрафов
		/// </summary>
		RstDriverPenalties,

		/// <summary>
		/// Реестр: Улица и населённые пункты
		/// </summary>
		RstPlaces,

		/// <summary>
		/// Реестр: Остановки
		/// </summary>
		RstStops,

		/// <summary>
		/// Реестр: Ценовые зоны
		/// </summary>
		RstPriceZones,

		/// <summary>
		/// Реестр: Диспетчеры
		/// </summary>
		RstUsers,

        /// <summary>
		/// Реестр: Диспетчеры сброс пароля
		/// </summary>
		RstUsersResetPassword,

        /// <summary>
        /// Реестр: Водители
        /// </summary>
        RstDrivers,

        /// <summary>
		/// Реестр: Водители сброс пароля
		/// </summary>
		RstDriversResetPassword,

        /// <summary>
        /// Реестр: Автомобили
        /// </summary>
        RstCars,

		/// <summary>
        /// Реестр: Партнеры
        /// </summary>
        RstPartners,

		/// <summary>
        /// Реестр: Клиенты
        /// </summary>
        RstClients,

		/// <summary>
        /// Реестр: Каналы
        /// </summary>
        RstChannels,

        /// <summary>
        /// Реестр: Группы Партнеров
        /// </summary>
        RstPartnersGroups,

        /// <summary>
        /// Реестр: Группы Клиентов
        /// </summary>
        RstClientsGroups,

        /// <summary>
		/// Геоданные
		/// </summary>
		RstGeoData = 32,

		/// <summary>
		/// Параметры работы систем
		/// </summary>
		Parameters = 19,

		/// <summary>
		/// Заказы
		/// </summary>
		Orders,

		/// <summary>
		/// Заказы: Доступ к модификации данных
		/// </summary>
		OrdersModification,

		/// <summary>
		/// Бухгалтерия: Безнал
		/// </summary>
		BookKeepNonCash,

		/// <summary>
		/// Бухгалтерия: Водители
		/// </summary>
		BookKeepDrivers,

		/// <summary>
		/// Бухгалтерия: Бонусные программы
		/// </summary>
		BookKeepLoyalPrograms,

		/// <summary>
		/// Бухгалтерия: Расчёты по агентским вознаграждениям
		/// </summary>
		BookKeepAgents = 33,

		/// <summary>
		/// Архивы
		/// </summary>
		Archives = 25,

		/// <summary>
		/// Доступ к модификации данных архивов
		/// </summary>
		ArchivesModification,

		/// <summary>
		/// Биржа заказов: Параметры
		/// </summary>
		OrdXchgParameters,

		/// <summary>
		/// Биржа заказов: Расчёты
		/// </summary>
		OrdXchgClearing,

		/// <summary>
		/// Биржа заказов: Закрытие дискуссий
		/// </summary>
		OrdXchgCloseDiscussions,

		/// <summary>
		/// Отчёты и выгрузки
		/// </summary>
		Reports,

		/// <summary>
		/// Тех.Поддержка
		/// </summary>
		TechSupport
	}
}
