using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WelviRex;
using WelviRex.App.Enums;
using ManageRegisters;
using ManageOrders;
using ManageGeoInfoCommon;

namespace ManageDriverShifts
{
  /// <summary>
  /// Shift record exchanged through DataContractSerializer; only [DataMember] properties go over
  /// the wire. Reference ids such as DRVID, CARID, STOPID, PREVSTOPID, CRTUSR and CLSUSR are
  /// non-nullable int, so an absent reference arrives as 0, not null, while the DateTime? fields
  /// stay null when unset. The string members that mirror driver, car, user and channel rows are
  /// display copies and are not refreshed when the ids change. DURATION is stored, not computed:
  /// changing STARTDT or ENDDT leaves it as it is, so a shift from 08:00 to 20:30 carries 12:30
  /// only if the producer wrote it. PREVSTOPID and PREVSTOPORDER exist to step the status back, so
  /// the current pair has to be copied into them before STOPID and STOPORDER move on. GPSLAT,
  /// GPSLON, DRVHOMELAT and DRVHOMELON default to 0. Wrapped in a Point, a 0 coordinate fails
  /// Point.Defined whenever GeoDataPrecision is positive, and the GeoInfo methods then throw.
  /// StopQueue, Colors and CurrentExecutingOrder start as null, so check them before use.
  /// </summary>
  [DataContract]
  public class DriverShift
  {
    /// <summary>
    /// Запись реестра смен
    /// </summary>
    [DataMember]
    public int RID { get; set; }

    /// <summary>
    /// Реестр водителей
    /// </summary>
    [DataMember]
    public int DRVID { get; set; }

    /// <summary>
    /// Реестр ТС
    /// </summary>
    [DataMember]
    public int CARID { get; set; }

    /// <summary>
    /// Текущий разряд тарифа для водителя
    /// </summary>
    [DataMember]
    public int CURSIGN { get; set; }

    /// <summary>
    /// Код текущего канала радиосвязи
    /// </summary>
    [DataMember]
    public int CURCHANNEL { get; set; }

    /// <summary>
    /// Текущий системный тариф
    /// </summary>
    [DataMember]
    public int CURTARIFF { get; set; }

    /// <summary>
    /// Дата и время выхода водителя на линию в зону обслуживания
    /// </summary>
    [DataMember]
    public DateTime? STARTDT { get; set; }

    /// <summary>
    /// Дата и время ухода водителя с линии из зоны обслуживания. Если не задано, значит еще не закрыта смена.
    /// </summary>
    [DataMember]
    public DateTime? ENDDT { get; set; }

    /// <summary>
    /// Длительность выполнения смены (ENDDT - STARTDT)
    /// </summary>
    [DataMember]
    public TimeSpan? DURATION { get; set; }

    /// <summary>
    /// Статус смены на момент вывода информации
    /// </summary>
    [DataMember]
    public DriverShiftStt STT { get; set; }

    /// <summary>
    /// Код заказа, в обработке по которому занят водитель. Выбирается для СТТ=DriverShiftStt.CarUponOrder
    /// </summary>
    [DataMember]
    public int STTACTIVE { get; set; }

    /// <summary>
    /// Время установки текущего статуса
    /// </summary>
    [DataMember]
    public DateTime? STTSET { get; set; }

    /// <summary>
    /// Идентификатор заказа с текущей по порядку остановкой
    /// </summary>
    [DataMember]
    public int STOPID { get; set; }

    /// <summary>
    /// Порядковый номер текущей остановки
    /// </summary>
    [DataMember]
    public int STOPORDER { get; set; }

    /// <summary>
    /// Дата и время прибытия на остановку
    /// </summary>
    [DataMember]
    public DateTime? STOPSET { get; set; }

    /// <summary>
    /// Если СТТ.В состоянии "На посадке", здесь указвается крайний срок выхода клиента, после которого фиксируется статус СТТ.Клиент не вышел.
    /// </summary>
    [DataMember]
    public DateTime? STOPLEAVE { get; set; }

    /// <summary>
    /// Идентификатор заказа с предыдущей по порядку остановкой (для возможности возврата статуса водителя к предыдущей остановке)
    /// </summary>
    [DataMember]
    public int PREVSTOPID { get; set; }

    /// <summary>
    /// Порядковый номер предыдущей остановки (для возможности возврата статуса водителя к предыдущей остановке)
    /// </summary>
    [DataMember]
    public int PREVSTOPORDER { get; set; }

    /// <summary>
    /// Если смена открыта в статусах "Выход на линию" или "Свободен", указывается момент ввода координат.
    /// </summary>
    [DataMember]
    public DateTime? GPSREQ { get; set; }

    /// <summary>
    /// Последние сообщенные координаты широты
    /// </summary>
    [DataMember]
    public double GPSLAT { get; set; }

    /// <summary>
    /// Последние сообщенные координаты долготы
    /// </summary>
    [DataMember]
    public double GPSLON { get; set; }

    /// <summary>
    /// Момент последнего приема заказа в смене (для Качества обслуживания)
    /// </summary>
    [DataMember]
    public DateTime? LASTORDER { get; set; }

    /// <summary>
    /// Точка стоянки водителя. Читается из SYS.VTOWNSTREET или SYS.VTOWNHOUSE
    /// </summary>
    [DataMember]
    public int DRVHOMEID { get; set; }

    /// <summary>
    /// Представление точки 
    /// </summary>
    [DataMember]
    public string DRVHOMENM { get; set; }

    /// <summary>
    /// Координаты широты точки стоянки водителя
    /// </summary>
    [DataMember]
    public double DRVHOMELAT { get; set; }

    /// <summary>
    /// Координаты долготы точки стоянки водителя
    /// </summary>
    [DataMember]
    public double DRVHOMELON { get; set; }

    /// <summary>
    /// Наименование статуса
    /// </summary>
    [DataMember]
    public string STTNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVFIRSTNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVLASTNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVMIDNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVNM { get; set; }

    /// <summary>
    /// Приоритет в распределении водителя Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public int DRVPRIORITY { get; set; }

    /// <summary>
    /// Прогрессирующий баланс Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public long DRVBALANCE { get; set; }

    /// <summary>
    /// Бонусный баланс Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public long DRVBONUSES { get; set; }

    /// <summary>
    /// Баланс для ограничения работы водителя Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public long DRVBALANCELIMIT { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVWORKPHONE { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVNOTE { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS
    /// </summary>
    [DataMember]
    public string CARNUM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS
    /// </summary>
    [DataMember]
    public string GARAGENUM { get; set; }

    /// <summary>
    /// Марка и модель ТС
    /// </summary>
    [DataMember]
    public string CARMAKERMODEL { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS плюс из таблицы SYS.VCARCOLORS
    /// </summary>
    [DataMember]
    public string CARCOLORNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS
    /// </summary>
    [DataMember]
    public string CARENDORSEMENTS { get; set; }

    /// <summary>
    /// Фактическое значение для текущего канала из таблицы SYS.VCHANNELS
    /// </summary>
    [DataMember]
    public string CURCHANNELNM { get; set; }

    /// <summary>
    /// Представление текущей остановки из подходящей по типу таблицы Orders.vORDEROPERATIONS / Orders.vORDEROPERLINES / Orders.vORDEROPERHOPS.
    /// </summary>
    [DataMember]
    public string STOPNM { get; set; }

    /// <summary>
    /// Представление предыдущей остановки из подходящей по типу таблицы Orders.vORDEROPERATIONS / Orders.vORDEROPERLINES / Orders.vORDEROPERHOPS.
    /// </summary>
    [DataMember]
    public string PREVSTOPNM { get; set; }

    /// <summary>
    /// Применяемая ставка
    /// </summary>
    [DataMember]
    public double? CURRENTRATE { get; set; }

    /// <summary>
    /// Дата и время, после которой снимается административная блокировка
    /// </summary>
    [DataMember]
    public DateTime? FORBIDEND { get; set; }

    /// <summary>
    /// Оператор, зарегистрировавший смену
    /// </summary>
    [DataMember]
    public int CRTUSR { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Users.vUSERS
    /// </summary>
    [DataMember]
    public string CRTUSRNM { get; set; }

    /// <summary>
    /// Оператор, закрывший смену
    /// </summary>
    [DataMember]
    public int CLSUSR { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Users.vUSERS
    /// </summary>
    [DataMember]
    public string CLSUSRNM { get; set; }

    /// <summary>
    /// Водитель, зарегистрировавший смену
    /// </summary>
    [DataMember]
    public int CRTDRV { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string CRTDRVNM { get; set; }

    /// <summary>
    /// Водитель, закрывший смену
    /// </summary>
    [DataMember]
    public int CLSDRV { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string CLSDRVNM { get; set; }

    /// <summary>
    /// Mixed-case name, unlike the upper-case columns above. The wire name follows the property
    /// name, so it is "Note" here and "NOTE" in DriverShiftHistory, and data member names are
    /// case-sensitive.
    /// </summary>
    [DataMember]
    public string Note { get; set; }

    /// <summary>
    /// Property initializers run only when the object is constructed, in code or by
    /// Newtonsoft.Json. DataContractSerializer skips constructors, so a payload without this member
    /// yields false there, not true.
    /// </summary>
    [DataMember]
    public bool OnShift { get; set; } = true;

    /// <summary>
    /// The explicit false equals the bool default, so it behaves the same under every serializer.
    /// </summary>
    [DataMember]
    public bool Claimed { get; set; } = false;

    /// <summary>
    /// No initializer, so this defaults to false. Nothing in this class ties it to STT, STTACTIVE
    /// or CurrentExecutingOrder, so the producer has to keep them consistent.
    /// </summary>
    [DataMember]
    public bool OnOrder
    {
      get;
      set;
    }

    /// <summary>
    /// Дистанция до поставки
    /// </summary>
    [DataMember]
    public int SupplyDistance { get; set; }

    /// <summary>
    /// Количество успешно завершенных заказов
    /// </summary>
    [DataMember]
    public int OrdersNumberCompletedSuccessfully { get; set; }

    /// <summary>
    /// Количество неуспешно завершенных заказов
    /// </summary>
    [DataMember]
    public int OrdersNumberCompletedUnsuccessfully { get; set; }

    /// <summary>
    /// Текущий выполняемый заказ
    /// </summary>
    [DataMember]
    public Order CurrentExecutingOrder { get; set; } = null;

    /// <summary>
    /// Цвета
    /// </summary>
    [DataMember]
    public TableConfiguredColor[] Colors { get; set; } = null;

    /// <summary>
    /// Очередь остановок
    /// </summary>
    [DataMember]
    public DriverShiftStopQueueItem[] StopQueue { get; set; }
  }

  /// <summary>
  /// Элемент очереди остановок к выполнению для контроля общего порядка обслуживания
  /// </summary>
  [DataContract]
  public class DriverShiftStopQueueItem
  {
    /// <summary>
    /// Порядковый номер остановки в заказе
    /// </summary>
    [DataMember]
    public int STOPORDER { get; set; }

    /// <summary>
    /// Место, в котором резервируется положение запрошенного водителя. Если NULL, положение не резервируется.
    /// </summary>
    [DataMember]
    public int? DRVSIGN { get; set; }

    /// <summary>
    /// Запрошенный к закреплению код водителя
    /// </summary>
    [DataMember]
    public int DRVID { get; set; }
  }

  /// <summary>
  /// Reduced shift view that carries a subset of DriverShift's members under the same names and
  /// meanings. Nothing links the two classes, so a member renamed or retyped in one has to be
  /// changed in the other to keep clients that read both in agreement. It lacks the balance, home
  /// point, previous stop and closing fields, including ENDDT, DURATION and STOPLEAVE.
  /// </summary>
  [DataContract]
  public class DriverShiftLite
  {
    /// <summary>
    /// Запись реестра смен
    /// </summary>
    [DataMember]
    public int RID { get; set; }

    /// <summary>
    /// Реестр водителей
    /// </summary>
    [DataMember]
    public int DRVID { get; set; }

    /// <summary>
    /// Реестр ТС
    /// </summary>
    [DataMember]
    public int CARID { get; set; }

    /// <summary>
    /// Текущий разряд тарифа для водителя
    /// </summary>
    [DataMember]
    public int CURSIGN { get; set; }

    /// <summary>
    /// Код текущего канала радиосвязи
    /// </summary>
    [DataMember]
    public int CURCHANNEL { get; set; }

    /// <summary>
    /// Статус смены на момент вывода информации
    /// </summary>
    [DataMember]
    public DriverShiftStt STT { get; set; }

    /// <summary>
    /// Идентификатор заказа с текущей по порядку остановкой
    /// </summary>
    [DataMember]
    public int STOPID { get; set; }

    /// <summary>
    /// Порядковый номер текущей остановки
    /// </summary>
    [DataMember]
    public int STOPORDER { get; set; }

    /// <summary>
    /// Если смена открыта в статусах "Выход на линию" или "Свободен", указывается момент ввода координат.
    /// </summary>
    [DataMember]
    public DateTime? GPSREQ { get; set; }

    /// <summary>
    /// Последние сообщенные координаты широты
    /// </summary>
    [DataMember]
    public double GPSLAT { get; set; }

    /// <summary>
    /// Последние сообщенные координаты долготы
    /// </summary>
    [DataMember]
    public double GPSLON { get; set; }

    /// <summary>
    /// Наименование статуса
    /// </summary>
    [DataMember]
    public string STTNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string DRVNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS
    /// </summary>
    [DataMember]
    public string GARAGENUM { get; set; }

    /// <summary>
    /// Марка и модель ТС
    /// </summary>
    [DataMember]
    public string CARMAKERMODEL { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS плюс из таблицы SYS.VCARCOLORS
    /// </summary>
    [DataMember]
    public string CARCOLORNM { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Cars.vCARS
    /// </summary>
    [DataMember]
    public string CARENDORSEMENTS { get; set; }

    /// <summary>
    /// Цвета
    /// </summary>
    [DataMember]
    public TableConfiguredColor[] Colors { get; set; } = null;

    /// <summary>
    /// Same default and the same DataContractSerializer caveat as DriverShift.OnShift: the true
    /// comes only from construction.
    /// </summary>
    [DataMember]
    public bool OnShift { get; set; } = true;
  }

  /// <summary>
  /// Краткая информация об истории состояний смены
  /// </summary>
  [DataContract]
  public class DriverShiftHistory
  {
    /// <summary>
    /// Код записи истории. Для типа "создание начала смены" равен коду смены RID
    /// </summary>
    [DataMember]
    public int RID { get; set; }

    /// <summary>
    /// Когда внесен элемент истории
    /// </summary>
    [DataMember]
    public DateTime? CREATED { get; set; }

    /// <summary>
    /// Тип события
    /// </summary>
    [DataMember]
    public DriverShiftEvents EVENTTP { get; set; }

    /// <summary>
    /// Наименование типа события
    /// </summary>
    [DataMember]
    public string EVENTTPNM { get; set; }

    /// <summary>
    /// Статус смены на момент вывода информации
    /// </summary>
    [DataMember]
    public DriverShiftStt STT { get; set; }

    /// <summary>
    /// Наименование статуса
    /// </summary>
    [DataMember]
    public string STTNM { get; set; }

    /// <summary>
    /// Идентификатор заказа с текущей по порядку остановкой. Может указывать на архивный заказ (ORDERARC)
    /// </summary>
    [DataMember]
    public int STOPID { get; set; }

    /// <summary>
    /// Наименование точки остановки
    /// </summary>
    [DataMember]
    public string STOPNM { get; set; }

    /// <summary>
    /// Точка стоянки водителя. Читается из SYS.VTOWNSTREET или SYS.VTOWNHOUSE
    /// </summary>
    [DataMember]
    public int DRVHOMEID { get; set; }

    /// <summary>
    /// Представление точки стоянки водителя
    /// </summary>
    [DataMember]
    public string DRVHOMENM { get; set; }

    /// <summary>
    /// Координаты широты точки стоянки водителя
    /// </summary>
    [DataMember]
    public double DRVHOMELAT { get; set; }

    /// <summary>
    /// Координаты долготы точки стоянки водителя
    /// </summary>
    [DataMember]
    public double DRVHOMELON { get; set; }

    /// <summary>
    /// Последние сообщенные координаты широты
    /// </summary>
    [DataMember]
    public double GPSLAT { get; set; }

    /// <summary>
    /// Последние сообщенные координаты долготы
    /// </summary>
    [DataMember]
    public double GPSLON { get; set; }

    /// <summary>
    /// Upper-case NOTE, while DriverShift uses Note. The two wire names differ, so a client mapping
    /// one onto the other has to translate.
    /// </summary>
    [DataMember]
    public string NOTE { get; set; }

    /// <summary>
    /// Оператор, внесший событие
    /// </summary>
    [DataMember]
    public int CRTUSR { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Users.vUSERS
    /// </summary>
    [DataMember]
    public string CRTUSRNM { get; set; }

    /// <summary>
    /// Водитель, зарегистрировавший смену
    /// </summary>
    [DataMember]
    public int CRTDRV { get; set; }

    /// <summary>
    /// Фактическое значение из таблицы Drivers.vDRIVERS
    /// </summary>
    [DataMember]
    public string CRTDRVNM { get; set; }
  }
}
