using System;
using System.Runtime.Serialization;
using WelviRex;
using WelviRex.App.Enums;

namespace ManageDictionaries
{
  #region Town

  /// <summary>
  /// Town dictionary row. RectangleDefined and RectangleDefinition carry no [DataMember], so
  /// DataContractSerializer leaves them out: a receiver always gets false and the default DateTime,
  /// and only the process that computed them sees their values. LowerCorner and UpperCorner do
  /// travel. GeoInfo.PointInRectangle throws if either is null or not Defined, so an unset corner
  /// has to be checked before use.
  /// </summary>
  [DataContract]
  public class Town
  {
    /// <summary>
    /// Код
    /// </summary>
    [DataMember]
    public int CD { get; set; }

    /// <summary>
    /// Код страны
    /// </summary>
    [DataMember]
    public int COUNTRY { get; set; }

    /// <summary>
    /// Язык
    /// </summary>
    [DataMember]
    public SysLangs LANG { get; set; }

    /// <summary>
    /// Название (ориентированное на язык)
    /// </summary>
    [DataMember]
    public string NM { get; set; }

    /// <summary>
    /// Чистое название
    /// </summary>
    [DataMember]
    public string PURENM { get; set; }

    /// <summary>
    /// Часовой пояс
    /// </summary>
    [DataMember]
    public string TIMEZONE { get; set; }

    /// <summary>
    /// Телефонный префикс
    /// </summary>
    [DataMember]
    public string PHONEPREFIX { get; set; }

    /// <summary>
    /// Название страны
    /// </summary>
    [DataMember]
    public string COUNTRYNM { get; set; }

    /// <summary>
    /// Код ISO страны (2 буквы)
    /// </summary>
    [DataMember]
    public string COUNTRYINTLCD2 { get; set; }

    /// <summary>
    /// Код ISO страны (3 буквы)
    /// </summary>
    [DataMember]
    public string COUNTRYINTLCD3 { get; set; }

    /// <summary>
    /// Код валюты
    /// </summary>
    [DataMember]
    public string CURRCD { get; set; }

    /// <summary>
    /// Координаты точки, для которой гарантируется вхождение в нее координат всех пунктов нахождения
    /// </summary>
    [DataMember]
    public Point LowerCorner { get; set; }

    /// <summary>
    /// Координаты точки, для которой гарантируется вхождение в нее координат всех пунктов нахождения
    /// </summary>
    [DataMember]
    public Point UpperCorner { get; set; }

    /// <summary>
    /// Область, ограниченная LowerCorner/UpperCorner, полностью установлена
    /// </summary>
    public bool RectangleDefined { get; set; }

    /// <summary>
    /// Момент, когда рассчитана ограничивающая область
    /// </summary>
    public DateTime RectangleDefinition { get; set; }
  }

  #endregion

  #region Street

  /// <summary>
  /// TOWN is a town code, the same kind of value as Town.CD; nothing here checks that the town
  /// exists. ACTIVE is an int, not a bool, and this class does not restrict its values.
  /// </summary>
  [DataContract]
  public class Street
  {
    /// <summary>
    /// Код
    /// </summary>
    [DataMember]
    public int CD { get; set; }

    /// <summary>
    /// Активность
    /// </summary>
    [DataMember]
    public int ACTIVE { get; set; }

    /// <summary>
    /// Код населенного пункта
    /// </summary>
    [DataMember]
    public int TOWN { get; set; }

    /// <summary>
    /// Язык
    /// </summary>
    [DataMember]
    public SysLangs LANG { get; set; }

    /// <summary>
    /// Название
    /// </summary>
    [DataMember]
    public string NM { get; set; }
  }

  #endregion

  #region PlaceOrStreet

  /// <summary>
  /// Место или улица
  /// </summary>
  [DataContract]
  public class PlaceOrStreet
  {
    /// <summary>
    /// Тип записи (улица, дом) 
    /// </summary>
    [DataMember]
    public PlaceOrStreetTypes RECTYPE { get; set; }

    /// <summary>
    /// Код записи 
    /// </summary>
    [DataMember]
    public int RECID { get; set; }

    /// <summary>
    /// Название
    /// </summary>
    [DataMember]
    public string NM { get; set; }

    /// <summary>
    /// Чистое название
    /// </summary>
    [DataMember]
    public string PURENM { get; set; }

    /// <summary>
    /// Код улицы (если запись указывает на дом) - ссылка на таблицу SYS.TOWNSTREET
    /// </summary>
    [DataMember]
    public int STREETID { get; set; }

    /// <summary>
    /// Улица
    /// </summary>
    [DataMember]
    public string STREETNM { get; set; }

    /// <summary>
    /// Номер дома
    /// </summary>
    [DataMember]
    public string HOUSE { get; set; }

    /// <summary>
    /// Широта
    /// </summary>
    [DataMember]
    public double GPSLAT { get; set; }

    /// <summary>
    /// Долгота
    /// </summary>
    [DataMember]
    public double GPSLON { get; set; }

    /// <summary>
    /// Ориентиры
    /// </summary>
    [DataMember]
    public string MEET { get; set; }
  }

  #endregion

  #region CarClass

  /// <summary>
  /// CD is typed as the CarClasses enum. DataContractSerializer writes non-flag enums by member
  /// name, so a numeric value with no matching member cannot be serialized. SELLAT and SELCYR give
  /// fixed spellings for string conversion.
  /// </summary>
  [DataContract]
  public class CarClass
  {
    /// <summary>
    /// Код
    /// </summary>
    [DataMember]
    public CarClasses CD { get; set; }

    /// <summary>
    /// Язык
    /// </summary>
    [DataMember]
    public SysLangs LANG { get; set; }

    /// <summary>
    /// Название
    /// </summary>
    [DataMember]
    public string NM { get; set; }

    /// <summary>
    /// Описание
    /// </summary>
    [DataMember]
    public string DESCR { get; set; }

    /// <summary>
    /// Код латиницей для корректного преобразования в строку
    /// </summary>
    [DataMember]
    public string SELLAT { get; set; }

    /// <summary>
    /// Код кириллицей для корректного преобразования в строку
    /// </summary>
    [DataMember]
    public string SELCYR { get; set; }
  }

  #endregion

  #region OrderType

  /// <summary>
  /// The enum rule from CarClass applies to CD here too. CarClasses lists the car classes that
  /// accept this order type. The array may be null or empty, and nothing here gives those two cases
  /// different meanings.
  /// </summary>
  [DataContract]
  public class OrderType
  {
    /// <summary>
    /// Код
    /// </summary>
    [DataMember]
    public OrderTypes CD { get; set; }

    /// <summary>
    /// Язык
    /// </summary>
    [DataMember]
    public SysLangs LANG { get; set; }

    /// <summary>
    /// Название
    /// </summary>
    [DataMember]
    public string NM { get; set; }

    /// <summary>
    /// Описание
    /// </summary>
    [DataMember]
    public string DESCR { get; set; }

    /// <summary>
    /// Код латиницей для корректного преобразования в строку
    /// </summary>
    [DataMember]
    public string SELLAT { get; set; }

    /// <summary>
    /// Код кириллицей для корректного преобразования в строку
    /// </summary>
    [DataMember]
    public string SELCYR { get; set; }

    /// <summary>
    /// Классы ТС, которые поддерживают этот тип заказа
    /// </summary>
    [DataMember]
    public CarClasses[] CarClasses { get; set; }
  }

  #endregion
}
