/*
 * Holds the driver's application settings as public fields that Json.NET serializes directly:
 * credentials, display and sound options, and the limits for order filtering and auto-capture. A
 * hook that runs before deserialization reapplies the field-initializer defaults, so JSON that
 * omits those fields still gets them. A hook that runs afterwards clamps the volume and price
 * limits to fixed ranges. ShallowCopy gives a copy without the password for export. Two computed
 * properties, left out of JSON, report whether filtering and auto-capture have any limit to apply.
 * StoredUserDataManager reads KeepPassword, SessionStarted and StoreCounter to decide when the
 * password is written and which copy of the settings wins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using EvbeBexConfig;
using NorviVik;

namespace GarvoNo
{
	/// <summary>
	/// Хранимые в приложении записи о пользовательской установке
	/// </summary>
	public class StoredUserData
	{
		/// <summary>
		/// Запомнить пароль пользователя
		/// </summary>
		public bool KeepPassword;
		/// <summary>
		/// Логин пользователя
		/// </summary>
		public string Login;
		/// <summary>
		/// Пароль пользователя
		/// </summary>
		public string Password;
		/// <summary>
		/// Установлен признак работы драйвера с сервером приложений под заполненными учетными данными пользователя
		/// </summary>
		public bool SessionStarted;
		/// <summary>
		/// Счётчик сохранений
		/// </summary>
		public int StoreCounter;
		/// <summary>
		/// Предпочитаемый сервис такси
		/// </summary>
		public string TaxiServiceId;
		/// <summary>
		/// Версия приложения
		/// </summary>
		public string AppVersion;
		/// <summary>
		/// Цветовая схема приложения
		/// </summary>
		public ColorSchemes ColorScheme;
		/// <summary>
		/// Ориентация экрана клиентского приложения
		/// </summary>
		public ScreenOrientations ScreenOrientation;
		/// <summary>
		/// Дата последней проверки обновления клиентского приложения
		/// </summary>
		public DateTime? LastClientUpdateCheckTime;
		/// <summary>
		/// Дата последней проверки и удаления просроченных сообщений чата
		/// </summary>
		public DateTime? LastChatCleanTime;
		/// <summary>
		/// Настроенные цветовые схемы типов сообщений в журнале
		/// </summary>
		public Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> LogMessageColors;
		/// <summary>
		/// Настроенное отображение типов сообщений в журнале
		/// </summary>
		public Dictionary<MessageGroups, bool> LogMessageVisibility;
		/// <summary>
		/// Выбранный программный навигатор
		/// </summary>
		public NavigatorType Navigator;
		/// <summary>
		/// Настроенные цветовые схемы типов оплат
		/// </summary>
		public Dictionary<ColorSchemes, Dictionary<PayTypes, int>> PayTypeColors;
		/// <summary>
		/// Действие после завершения заказа
		/// </summary>
		public PutOnAutoStopTypes PutOnAutoStopAfterOrderFinish;
		/// <summary>
		/// Действие после завершения смены
		/// </summary>
		public PutOnAutoStopTypes PutOnAutoStopAfterShift;
		/// <summary>
		/// Размер текста приложения в %
		/// </summary>
		public float TextSize;
		/// <summary>
		/// Настройка работы контроля превышения скорости GPS-навигации
		/// </summary>
		public bool CheckSpeedLimit;
		/// <summary>
		/// Настройка работы выбора метода вызова такси
		/// </summary>
		public bool SelectCallMethod;
		/// <summary>
		/// Настройка показа дополнительных строк плана смены
		/// </summary>
		public bool UseStringProvisions;
		/// <summary>
		/// Пользовательские мелодии оповещений
		/// </summary>
		public Dictionary<Songs, string> UserSongs;
		/// <summary>
		/// Настройка расположения новых заказов в конце списка
		/// </summary>
		public bool OrdersListLastOnBottom;
		/// <summary>
		/// Настройка расположения заказов в группе "на перспективу" в конце списка
		/// </summary>
		public bool PreliminaryOrdersListLastOnBottom;
		/// <summary>
		/// Включение детального логирования "просмотра" заказов
		/// </summary>
		public bool DriverApplicationDetailLogging;

		/// <summary>
		/// Настройки фильтрации заказов - макс.расстояние от заказа до отведённого на подачу
		/// </summary>
		public float FilterDistance;
		/// <summary>
		/// Настройки фильтрации заказов - фильтрация включена
		/// </summary>
		public bool FilterEnabled;
		/// <summary>
		/// Настройки фильтрации заказов - минимальная транзакционная цена
		/// </summary>
		public int FilterMinPrice;
		/// <summary>
		/// Настройки фильтрации заказов - макс.расстояние от заказа до водителя
		/// </summary>
		public float FilterRadius;


		/// <summary>
		/// Настройка автоматического захвата заказов - макс.расстояние от заказа до отведённого на подачу
		/// </summary>
		public float AutoCaptureDistance;
		/// <summary>
		/// Настройка автоматического захвата заказов - включена
		/// </summary>
		public bool AutoCaptureEnabled;
		/// <summary>
		/// Настройка автоматического захвата заказов - запрашивать подтверждение
		/// </summary>
		public bool AutoCaptureConfirmation;
		/// <summary>
		/// Настройка автоматического захвата заказов - минимальная транзакционная цена
		/// </summary>
		public int AutoCaptureMinPrice;
		/// <summary>
		/// Настройка автоматического захвата заказов - макс.расстояние от заказа до водителя
		/// </summary>
		public float AutoCaptureRadius;


		/// <summary>
		/// Цветовая схема выбирается автоматически
		/// </summary>
		public bool ColorSchemeAutoSet = true;

		/// <summary>
		/// Показать автоссылки в чате
		/// </summary>
		public bool ShowAutoLinks = true;

		/// <summary>
		/// Показывать комментарии в списке заказов
		/// </summary>
		public bool ShowCommentsInList = true;

		/// <summary>
		/// Громкость оповещений
		/// </summary>
		public int SoundVolume = 100;

		/// <summary>
		/// Настройка использования для измерения расстояний сервисов для расчёта расстояния по карте (API GPS навигатора), в отличие от расчёта по прямой
		/// </summary>
		public bool UseGeoDistanceService = true;

		/// <summary>
		/// Включить вибрацию
		/// </summary>
		public bool Vibration = true;

		/// <summary>
		/// Отображать заказы, не провходящие под фильтр
		/// </summary>
		public bool FilterShowUnsuitable = true;

		/// <summary>
		/// Настройка автоматического захвата заказов - время
		/// </summary>
		public int AutoCaptureTime = 5;

		/// <summary>
		/// Копия объекта без конфиденциальных данных
		/// </summary>
		public StoredUserData ShallowCopy()
		{
			// MemberwiseClone copies field values only, so the copy shares its dictionaries
			// (colors, visibility, songs) with the original. Changing their contents through the
			// copy also changes this object.
			var result = (StoredUserData)MemberwiseClone();
			// Only the copy loses the password. The original keeps it, so the export to central
			// storage carries no credentials and the running app keeps its login.
			result.Password = null;
			return result;
		}

		#region VALIDATION

		/// <summary>
		/// Runs before Json.NET fills the fields, so any of these settings missing from the JSON
		/// keep the values set here, which match the field initializers.
		/// </summary>
		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			ColorSchemeAutoSet = true;
			ShowAutoLinks = true;
			SoundVolume = 100;
			UseGeoDistanceService = true;
			Vibration = true;
			AutoCaptureTime = 5;
		}

		/// <summary>
		/// Runs after all fields are set, so the clamps apply to whatever values the JSON held.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// Volume is clamped to 0..100: a stored 150 becomes 100 and -5 becomes 0.
			SoundVolume = Math.Max(Math.Min(SoundVolume, 100), 0);

			// Both minimum prices are clamped to 0..500, so 800 becomes 500. A value clamped to 0
			// also counts as no price limit in IsFilterEnabled and IsAutoCaptureEnabled.
			FilterMinPrice = Math.Max(Math.Min(FilterMinPrice, 500), 0);
			AutoCaptureMinPrice = Math.Max(Math.Min(AutoCaptureMinPrice, 500), 0);
		}

		#endregion


		/// <summary>
		/// Включен ли автозахват заказов
		/// </summary>
		[JsonIgnore]
		public bool IsAutoCaptureEnabled
			{ get { return AutoCaptureEnabled && (AutoCaptureDistance > 0f || AutoCaptureMinPrice > 0 || AutoCaptureRadius > 0f); } }

		/// <summary>
		/// Включен ли Фильтр заказов
		/// </summary>
		[JsonIgnore]
		public bool IsFilterEnabled
			{ get { return FilterEnabled && (FilterDistance > 0f || FilterMinPrice > 0 || FilterRadius > 0f); } }
	}
}
