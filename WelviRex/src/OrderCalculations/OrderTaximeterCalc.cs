using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using WelviRex;
using WelviRex.App.Enums;

namespace OrderCalculations
{
    /// <summary>
    /// Класс для хранения параметров и результатов посегментного расчета стоимости заказа таксометром.
    /// </summary>
    public class OrderTaximeterCalculations
    {
        /// <summary>
        /// ID заказа.
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Начальный тариф, в соответствии с которым произведен расчет стоимости подачи.
        /// </summary>
        public TariffAndRule InitialTariffId { get; set; }

        /// <summary>
        /// Наименование начального тарифа.
        /// </summary>
        public string InitialTariffName { get; set; }

        /// <summary>
        /// Наименование правила начального тарифа.
        /// </summary>
        public string InitialRuleName { get; set; }

        /// <summary>
        /// Serialized like every other public property here; nothing in this class reads or checks
        /// it.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Список сегментов.
        /// </summary>
        public List<OrderTaximeterCalcSegment> Segments { get; set; }

        /// <summary>
        /// Первый сегмент.
        /// </summary>
        [JsonIgnore]
        public OrderTaximeterCalcSegment First { get { return Segments?.FirstOrDefault(); } }

        /// <summary>
        /// Последний сегмент.
        /// </summary>
        [JsonIgnore]
        public OrderTaximeterCalcSegment Last { get { return Segments?.LastOrDefault(); } }
    }

    /// <summary>
    /// Класс для хранения параметров и результатов расчета стоимости заказа таксометром в сегменте.
    /// </summary>
    public class OrderTaximeterCalcSegment
    {
        /// <summary>
        /// Номер сегмента.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Тип сегмента.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SegmentType Type { get; set; }

        /// <summary>
        /// Признак платного простоя.
        /// </summary>
        public bool PaidPause { get; set; }

        /// <summary>
        /// Признак запрета авто-переключения тарифа на этом сегменте.
        /// </summary>
        public bool AutoSelectTariffDisabled { get; set; }

        /// <summary>
        /// Начальная точка местоположения.
        /// </summary>
        public Point StartPoint { get; set; }

        /// <summary>
        /// Финальная точка местоположения.
        /// </summary>
        public Point FinishPoint { get; set; }

        /// <summary>
        /// Время начала сегмента.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Время конца сегмента.
        /// </summary>
        public DateTime FinishTime { get; set; }

        /// <summary>
        /// Скорость машины на старте сегмента, определенная по координатам.
        /// </summary>
        public double StartSpeedByGPS { get; set; }

        /// <summary>
        /// Скорость машины на финише сегмента, определенная по координатам.
        /// </summary>
        public double FinishSpeedByGPS { get; set; }

        /// <summary>
        /// Средняя скорость машины во временном интервале, определенная по координатам.
        /// </summary>
        public double AverageSpeedByInterval { get; set; }

        /// <summary>
        /// Дистанция.
        /// </summary>
        public int Distance { get; set; }

        /// <summary>
        /// Скорректированная дистанция, применяемая для расчетов.
        /// </summary>
        public int DistanceToCalc { get; set; }

        /// <summary>
        /// Длительность.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Скорректированная длительность, применяемая для расчетов.
        /// </summary>
        public int DurationToCalc { get; set; }

        /// <summary>
        /// Стоимость за пройденную дистанцию.
        /// </summary>
        public double CostByDistance { get; set; }

        /// <summary>
        /// Стоимость за потраченное время.
        /// </summary>
        public double CostByDuration { get; set; }

        /// <summary>
        /// Стоимость за предоставления.
        /// </summary>
        public double CostByProvisions { get; set; }

        /// <summary>
        /// Общая стоимость сегмента с учетом начальной стоимости.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Общая пройденная дистанция.
        /// </summary>
        public int TotalDistance { get; set; }

        /// <summary>
        /// Общая потраченное время в пути.
        /// </summary>
        public int TotalDuration { get; set; }

        /// <summary>
        /// Общая длительность едущего сгмента.
        /// </summary>
        public int TotalDurationRiding { get; set; }

        /// <summary>
        /// Общая длительность сегмента простоя.
        /// </summary>
        public int TotalDurationStandby { get; set; }

        /// <summary>
        /// Общая стоимость за дистанцию с предыдущих сегментов.
        /// </summary>
        public double TotalCostByDistance { get; set; }

        /// <summary>
        /// Общая стоимость за время с предыдущих сегментов.
        /// </summary>
        public double TotalCostByDuration { get; set; }

        /// <summary>
        /// Общая стоимость из-за скорость ниже минимального порога с предыдущих сегментов.
        /// </summary>
        public double TotalCostByDrivingRate { get; set; }

        /// <summary>
        /// Общая стоимость за предоставления с предыдущих сегментов.
        /// </summary>
        public double TotalCostByProvisions { get; set; }

        /// <summary>
        /// Общая стоимость с учетом предыдущих сегментов.
        /// </summary>
        public double TotalCost { get; set; }

        /// <summary>
        /// Общая минимальная стоимость с учетом предыдущих сегментов.
        /// </summary>
        public double TotalCostMin { get; set; }

        /// <summary>
        /// Общая скидка с учетом предыдущих сегментов.
        /// </summary>
        public double TotalDiscount { get; set; }

        /// <summary>
        /// Общая стоимость к оплате с учетом предыдущих сегментов.
        /// </summary>
        public double TotalCostToPay { get; set; }

        /// <summary>
        /// Сумма начисленных бонусов.
        /// </summary>
        public double TotalLoyalBonuses { get; set; }

        /// <summary>
        /// Общая стоимость к расчету с учетом предыдущих сегментов.
        /// </summary>
        public double TotalCostToCalc { get; set; }

        /// <summary>
        /// Начальный ID тарифа с правилом.
        /// </summary>
        public TariffAndRule TariffId { get; set; }

        /// <summary>
        /// Начальное название тарифа сегмента.
        /// </summary>
        public string TariffName { get; set; }

        /// <summary>
        /// Начальное название правила сегмента.
        /// </summary>
        public string RuleName { get; set; }

        /// <summary>
        /// Признак авто-переключения тарифа.
        /// </summary>
        public bool TariffAutoSwitchable { get; set; }

        /// <summary>
        /// ID ценовой зоны сегмента.
        /// </summary>
        public int PriceZoneId { get; set; }

        /// <summary>
        /// Наименование ценовой зоны сегмента.
        /// </summary>
        public string PriceZoneName { get; set; }

        /// <summary>
        /// Параметры источника заказа сегмента.
        /// </summary>
        public OrderSourceSizeParameters SourceSize { get; set; }

        /// <summary>
        /// Повышенная расценка, установленная согласно праздничному графику расчета.
        /// </summary>
        public double? HolidayRate { get; set; }

        /// <summary>
        /// Повышенная расценка, установленная согласно графику расчета по дням недели.
        /// </summary>
        public double? WeekdayRate { get; set; }

        /// <summary>
        /// Расценка при движении.
        /// </summary>
        public double? DrivingRate { get; set; }

        /// <summary>
        /// Дополнительная расценка.
        /// </summary>
        public double? AdditionalRate { get; set; }

        /// <summary>
        /// Минимальная стоимость.
        /// </summary>
        public int PriceCostMinimal { get; set; }

        /// <summary>
        /// Стоимость подачи.
        /// </summary>
        public int PriceMounting { get; set; }

        /// <summary>
        /// Дистанция, включаемая в стоимость подачи.
        /// </summary>
        public int MountingDistance { get; set; }

        /// <summary>
        /// Стоимость за километр.
        /// </summary>
        public int PriceOfDistance { get; set; }

        /// <summary>
        /// Стоимость за минуту при движении.
        /// </summary>
        public int PriceOfTimeWorking { get; set; }

        /// <summary>
        /// Стоимость за минуту при простое.
        /// </summary>
        public int PriceOfTimeStandby { get; set; }

        /// <summary>
        /// Бесплатный простой.
        /// </summary>
        public int FreeTimeStandby { get; set; }

        /// <summary>
        /// Сумма начисленных бонусов.
        /// </summary>
        public int LoyalBonuses { get; set; }

        /// <summary>
        /// Размер скидки (в абсолютной величине).
        /// </summary>
        public int LoyalDiscountSize { get; set; }

        /// <summary>
        /// Размер скидки (в процентах).
        /// </summary>
        public int LoyalDiscountPercent { get; set; }

        /// <summary>
        /// Флаг, определяющий необходимость вычитания бесплатных минут простоя.
        /// </summary>
        public bool PayForOverTimeStandby { get; set; }

        /// <summary>
        /// Список предоставлений.
        /// </summary>
        public List<OrderTaximeterProvision> Provisions { get; set; }

        /// <summary>
        /// Параметры расчета стоимости подачи.
        /// </summary>
        public OrderTaximeterSupplyPayment SupplyPayment { get; set; }

        /// <summary>
        /// Параметры расчета стоимости простоя.
        /// </summary>
        public OrderTaximeterStandbyPayment StandbyPayment { get; set; }

        /// <summary>
        /// Параметры расчета начислений на договорной счет.
        /// </summary>
        public OrderTaximeterAgentFeeAccrual AgentFeeAccrual { get; set; }

        /// <summary>
        /// Параметры расчета стоимости просрочки.
        /// </summary>
        public OrderTaximeterLate Late { get; set; }

        /// <summary>
        /// Тип смены предоставления водителем на этом сегменте или null.
        /// </summary>
        public OrderTypes? ChangedProvision { get; set; }

        /// <summary>
        /// Возвращает полную копию текущего объекта.
        /// </summary>
        public OrderTaximeterCalcSegment Clone()
        {
            // MemberwiseClone copies value fields and shares every reference field. The lines
            // below replace only the points and the provision list, so SupplyPayment,
            // StandbyPayment, AgentFeeAccrual, Late, SourceSize and TariffId stay shared with the
            // original, and mutating them through the copy changes the source segment too.
            OrderTaximeterCalcSegment copy = (OrderTaximeterCalcSegment)MemberwiseClone();
            // A new Point is built so that moving the copy's start point does not move the
            // original's. Null stays null.
            copy.StartPoint = StartPoint != null ? new Point(StartPoint) : null;
            copy.FinishPoint = FinishPoint != null ? new Point(FinishPoint) : null;
            // Both the list and each provision are cloned, so adding, removing or editing
            // provisions on the copy leaves the source segment untouched.
            copy.Provisions = Provisions != null ? new List<OrderTaximeterProvision>(Provisions.Select(x => x.Clone())) : null;
            return copy;
        }
    }

    /// <summary>
    /// Класс для хранения примененного в сегменте предоставления.
    /// </summary>
    public class OrderTaximeterProvision
    {
        /// <summary>
        /// Тип предоставления.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OrderTypes Provision { get; set; }

        /// <summary>
        /// Относительная добавка к стоимости заказа.
        /// </summary>
        public int RelativeAddition { get; set; }

        /// <summary>
        /// Абсолютная добавка к стоимости заказа.
        /// </summary>
        public int AbsoluteAddition { get; set; }

        /// <summary>
        /// Водитель самостоятельно включает дополнения.
        /// </summary>
        public bool DriverCanSwitch { get; set; }

        /// <summary>
        /// Возможность откатить.
        /// </summary>
        public bool Reversable { get; set; }

        /// <summary>
        /// Является ли множителем к стоимости сегмента.
        /// </summary>
        public bool Multiply { get; set; }

        /// <summary>
        /// Признак удаления предоставления.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Стоимость предоставления.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Возвращает копию текущего объекта.
        /// </summary>
        public OrderTaximeterProvision Clone()
        {
            // A shallow copy is a full copy here because every member is a value type or an enum.
            return (OrderTaximeterProvision)MemberwiseClone();
        }
    }

    /// <summary>
    /// Класс для хранения параметров расчета стоимости простоя.
    /// </summary>
    public class OrderTaximeterStandbyPayment
    {
        /// <summary>
        /// Длительность простоя.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Длительность простоя, применяемая для расчетов.
        /// </summary>
        public int DurationToCalc { get; set; }

        /// <summary>
        /// Относительный размер расценки.
        /// </summary>
        public int Relative { get; set; }

        /// <summary>
        /// Абсолютный размер расценки.
        /// </summary>
        public int Absolute { get; set; }

        /// <summary>
        /// Стоимость простоя.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Предыдущая стоимость простоя.
        /// </summary>
        public double PreviousCost { get; set; }

        /// <summary>
        /// Стоимость простоя, применяемая для расчетов.
        /// </summary>
        public double CostToCalc { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета стоимости подачи.
    /// </summary>
    public class OrderTaximeterSupplyPayment
    {
        /// <summary>
        /// Наименование чекпоинта.
        /// </summary>
        public string CheckpointName { get; set; }

        /// <summary>
        /// Расположение чекпоинта.
        /// </summary>
        public Point CheckpointLocation { get; set; }

        /// <summary>
        /// Расстояние по прямой.
        /// </summary>
        public int LinearDistance { get; set; }

        /// <summary>
        /// Расстояние по маршруту.
        /// </summary>
        public int DrivingDistance { get; set; }

        /// <summary>
        /// Стоимость расстояния.
        /// </summary>
        public int PriceOfDistance { get; set; }

        /// <summary>
        /// Стоимость подачи.
        /// </summary>
        public double Cost { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета начислений на договорной счет.
    /// </summary>
    public class OrderTaximeterAgentFeeAccrual
    {
        /// <summary>
        /// Процент начисления.
        /// </summary>
        public int Percent { get; set; }

        /// <summary>
        /// Фактический процент начисления.
        /// </summary>
        public int FactPercent { get; set; }

        /// <summary>
        /// Абсолютный размер начисления.
        /// </summary>
        public int Absolute { get; set; }

        /// <summary>
        /// Признак ручной установки.
        /// </summary>
        public bool SetManually { get; set; }

        /// <summary>
        /// Плановая сумма начисления.
        /// </summary>
        public double PlannedCost { get; set; }

        /// <summary>
        /// Сумма начисления.
        /// </summary>
        public double Cost { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров источника заказа в сегменте.
    /// </summary>
    public class OrderSourceSizeParameters
    {
        /// <summary>
        /// Множитель.
        /// </summary>
        public double Rate { get; set; }

        /// <summary>
        /// Абсолютный размер расценки.
        /// </summary>
        public int Absolute { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета стоимости просрочки.
    /// </summary>
    public class OrderTaximeterLate
    {
        /// <summary>
        /// Длительность просрочки.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Относительный размер штрафа.
        /// </summary>
        public int Relative { get; set; }

        /// <summary>
        /// Абсолютный размер штрафа.
        /// </summary>
        public int Absolute { get; set; }

        /// <summary>
        /// Стоимость просрочки.
        /// </summary>
        public double Cost { get; set; }
    }

    /// <summary>
    /// Класс для хранения данных по ценовой зоне.
    /// </summary>
    public class OrderPriceZone
    {
        /// <summary>
        /// ID ценовой зоны.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Название ценовой зоны.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Скоростной лимит для ценовой зоны.
        /// </summary>
        public double SpeedLimit { get; set; }

        /// <summary>
        /// Список ограничивающих ценовую зону регионов.
        /// </summary>
        public List<Point[]> Regions { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета стоимости заказа по тарифам таксометром.
    /// </summary>
    public class OrderTaximeterParameters
    {
        /// <summary>
        /// Список доступных для заказа тарифов по ID с параметрами.
        /// </summary>
        public Dictionary<int, OrderTaximeterTariff> Tariffs { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров тарифа.
    /// </summary>
    public class OrderTaximeterTariff
    {
        /// <summary>
        /// Наименование тарифа (только для таксометра).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Параметры.
        /// </summary>
        public OrderTaximeterTariffParameters Parameters { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета стоимости заказа по тарифам с правилами таксометром.
    /// </summary>
    public class OrderTaximeterRuleParameters
    {
        /// <summary>
        /// Список доступных для заказа тарифов по ID с правилом с параметрами.
        /// </summary>
        public Dictionary<TariffAndRule, OrderTaximeterTariffAndRule> Tariffs { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров тарифа.
    /// </summary>
    public class OrderTaximeterTariffAndRule : OrderTaximeterTariff
    {
        /// <summary>
        /// Наименование правила (только для таксометра).
        /// </summary>
        public string Rule { get; set; }
    }

    /// <summary>
    /// Класс для хранения тарифа с названием правила.
    /// </summary>
    public class TariffAndRule : IEquatable<TariffAndRule>
    {
        /// <summary>
        /// Конструктор тарифа с правилом.
        /// </summary>
        /// <param name="tariff">ID тарифа.</param>
        /// <param name="rule">Название правила.</param>
        public TariffAndRule(int tariff, string rule = null)
        {
            // Both members are get-only and set once here. The object can therefore serve as a
            // dictionary key without its hash changing after insertion.
            Tariff = tariff;
            Rule = rule;
        }

        /// <summary>
        /// Тариф.
        /// </summary>
        public int Tariff { get; }

        /// <summary>
        /// Название правила.
        /// </summary>
        public string Rule { get; }

        /// <summary>
        /// Сравнение объектов.
        /// </summary>
        /// <param name="obj">Сравниваемый объект.</param>
        public bool Equals(TariffAndRule obj)
        {
            // Only the typed Equals is shown. Dictionary<TariffAndRule, ...> uses it through
            // EqualityComparer<T>.Default because the class implements IEquatable<T>.
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Rule comparison is ordinal and case-sensitive, so "Night" and "night" are different
            // keys. A null rule equals only another null rule, not an empty string.
            return obj.Tariff == Tariff && string.Equals(obj.Rule, Rule, StringComparison.Ordinal);
        }

        /// <summary>
        /// Получить hash обекта.
        /// </summary>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals. A null rule contributes 0, so (5, null) hashes to
            // the same value as Tariff 5 alone. Equal-hash keys are still told apart by Equals.
            return Tariff.GetHashCode() ^ (Rule?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// Класс для хранения параметров тарифа по сегментам.
    /// </summary>
    public class OrderTaximeterTariffParameters
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        public OrderTaximeterTariffParameters()
        {
            // Default of 1 km/h expressed in metres per second: 1000 m / 3600 s = 0.2777... .
            // Values set later, for example by deserialization, overwrite it.
            MinimalCarSpeed = 0.2777777777777778;
        }
        #endregion


        /// <summary>
        /// Список правил по их названиям.
        /// </summary>
        public Dictionary<string, OrderTaximeterTariffParameters> Rules { get; set; }

        /// <summary>
        /// Список ценовых зон, разрешенных для применения тарифа.
        /// </summary>
        public string[] PriceZoneNames { get; set; }

        /// <summary>
        /// Допускается ли применение тарифа за пределами ценовых зон.
        /// </summary>
        public bool OutOfZones { get; set; }

        /// <summary>
        /// Список чекпоинтов для подачи.
        /// </summary>
        public Checkpoint[] Checkpoints { get; set; }

        /// <summary>
        /// Доступные классы автомобилей.
        /// </summary>
        public CarClasses[] CarClasses { get; set; }

        /// <summary>
        /// Доступные временные интервалы.
        /// </summary>
        public OrderTaximeterTimeInterval[] TimeIntervals { get; set; }

        /// <summary>
        /// Доступные типы заказов.
        /// </summary>
        public OrderTypes[] OrderTypes { get; set; }

        /// <summary>
        /// Не указан тип заказа.
        /// </summary>
        public bool OrderTypesNotSet { get; set; }

        /// <summary>
        /// Доступные типы платежей.
        /// </summary>
        public PayTypes[] PayTypes { get; set; }

        /// <summary>
        /// Минимальная стоимость.
        /// </summary>
        public int PriceCostMinimal { get; set; }

        /// <summary>
        /// Стоимость подачи.
        /// </summary>
        public int PriceMounting { get; set; }

        /// <summary>
        /// Дистанция, включаемая в стоимость подачи.
        /// </summary>
        public int PriceMountingDistance { get; set; }

        /// <summary>
        /// Расстояния дистанций (метры) по которым расчитывать стоимость подачи.
        /// </summary>
        public Dictionary<int, int> PriceOfDistance { get; set; }

        /// <summary>
        /// Расстояния дистанций (метры) по которым расчитывать стоимость расстояния от подачи до чекпоинта.
        /// </summary>
        public Dictionary<int, int> SupplyPriceOfDistance { get; set; }

        /// <summary>
        /// Точки, исключаемые при расчете стоимости подачи.
        /// </summary>
        public Point[] SupplyExclusionPoints { get; set; }

        /// <summary>
        /// Дистанция исключения при расчете стоимости подачи.
        /// </summary>
        public int SupplyExclusionDistance { get; set; }

        /// <summary>
        /// Количество ближайших чекпоинтов для обработки.
        /// </summary>
        public int SupplyCheckpointsToProcess { get; set; }

        /// <summary>
        /// Стоимость минуты в пути и при остановке.
        /// </summary>
        public int PriceOfTimeWorking { get; set; }

        /// <summary>
        /// Стоимость минуты простоя.
        /// </summary>
        public int PriceOfTimeStandby { get; set; }

        /// <summary>
        /// Изменения стоимости простоя по скорости.
        /// </summary>
        public Dictionary<int, OrderTaximeterStandbyPrice> StandbyPrices { get; set; }

        /// <summary>
        /// Доплаты/скидки по источникам заказам.
        /// </summary>
        public OrderSourceSize[] SourceSizes { get; set; }

        /// <summary>
        /// Настройки изменения расценок согласно праздничному графику расчёта.
        /// </summary>
        public OrderTaximeterHolidayRate[] HolidayRates { get; set; }

        /// <summary>
        /// Настройки изменения расценок согласно графику расчёта по дням недели.
        /// </summary>
        public OrderTaximeterWeekdayRate[] WeekdayRates { get; set; }

        /// <summary>
        /// Расценка при движении.
        /// </summary>
        public double? DrivingRate { get; set; }

        /// <summary>
        /// Дополнительная расценка.
        /// </summary>
        public double? AdditionalRate { get; set; }

        /// <summary>
        /// Минимальная скорость автомобиля в метрах в секунду для расчёта стоимости едущего сегмента.
        /// </summary>
        public double MinimalCarSpeed { get; set; }

        /// <summary>
        /// Бесплатная минута простоя.
        /// </summary>
        public int FreeTimeStandby { get; set; }

        /// <summary>
        /// Флаг, определяющий необходимость вычитания бесплатных минут простоя.
        /// </summary>
        public bool PayForOverTimeStandby { get; set; }

        /// <summary>
        /// Список предоставлений.
        /// </summary>
        public Dictionary<OrderTypes, OrderTaximeterProvisionParameters> Provisions { get; set; }

        /// <summary>
        /// Штрафы за просрочки по минутам.
        /// </summary>
        public Dictionary<int, OrderTaximeterLatePenalty> LatePenalties { get; set; }

        /// <summary>
        /// Делимость.
        /// </summary>
        public int Divisibility { get; set; }

        /// <summary>
        /// Возможность включения простоя между сегментами.
        /// </summary>
        public bool PauseAllowed { get; set; }

        /// <summary>
        /// Возможность закрытия простоя переводом в состояние "Передвижение".
        /// </summary>
        public bool PauseEndsOnRiding { get; set; }

        /// <summary>
        /// Доступно только включение простоя между сегментами.
        /// </summary>
        public bool StandbyPauseOnly { get; set; }

        /// <summary>
        /// Тариф доступен для выбора водителем.
        /// </summary>
        public bool SelectableByDriver { get; set; }

        /// <summary>
        /// Тариф доступен для автоматической смены.
        /// </summary>
        public bool AutoSwitchable { get; set; }

        /// <summary>
        /// Тариф доступен для выбора в таксометре по умолчанию.
        /// </summary>
        public bool DefaultForTaximeter { get; set; }

        /// <summary>
        /// Признак запрета использования тарифа в заказах.
        /// </summary>
        public bool Abstract { get; set; }

        /// <summary>
        /// Признак использования тарифа в таксометре.
        /// </summary>
        public bool UsingForTaximeter { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров стоимости простоя по скорости.
    /// </summary>
    public class OrderTaximeterStandbyPrice
    {
        /// <summary>
        /// Множитель.
        /// </summary>
        public int Relative { get; set; }

        /// <summary>
        /// Абсолютный размер расценки.
        /// </summary>
        public int Absolute { get; set; }

        /// <summary>
        /// Относительный размер расценки рассчитывается относительно предыдущей границы по скорости.
        /// </summary>
        public bool RelationFromPreviousMargin { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров штрафа за просрочку.
    /// </summary>
    public class OrderTaximeterLatePenalty
    {
        /// <summary>
        /// Множитель.
        /// </summary>
        public int Relative { get; set; }

        /// <summary>
        /// Абсолютное значение расценки.
        /// </summary>
        public int Absolute { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров предоставлений.
    /// </summary>
    public class OrderTaximeterProvisionParameters
    {
        /// <summary>
        /// Относительная добавка к стоимости заказа.
        /// </summary>
        public int RelativeAddition { get; set; }

        /// <summary>
        /// Абсолютная добавка к стоимости заказа.
        /// </summary>
        public int AbsoluteAddition { get; set; }

        /// <summary>
        /// Водитель самостоятельно включает дополнения.
        /// </summary>
        public bool DriverCanSwitch { get; set; }

        /// <summary>
        /// Возможность откатить.
        /// </summary>
        public bool Reversable { get; set; }

        /// <summary>
        /// Является ли множителем к стоимости сегмента.
        /// </summary>
        public bool Multiply { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров приоритетного временного интервала.
    /// </summary>
    public class OrderTaximeterTimeInterval
    {
        /// <summary>
        /// Backing fields start at 0, which passes the range check, so an unset interval begins and
        /// ends at hour 0.
        /// </summary>
        private int _hoursFrom;
        private int _hoursTo;

        /// <summary>
        /// Время, от которого действует приоритетный интервал.
        /// </summary>
        public int HoursFrom
        {
            get { return _hoursFrom; }
            set
            {
                // Only 0..23 is accepted, and an invalid value throws instead of being clamped.
                // The same check runs when the value comes from deserialization, so bad
                // configuration fails at load time. HoursFrom is not compared with HoursTo, so an
                // interval such as 22..6 is accepted as given.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursFrom", value, "Invalid value");
                _hoursFrom = value;
            }
        }

        /// <summary>
        /// Время, до которого действует приоритетный интервал.
        /// </summary>
        public int HoursTo
        {
            get { return _hoursTo; }
            set
            {
                // Same 0..23 rule as HoursFrom. The bound is the hour number itself, so 23 is the
                // last hour that can be named.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursTo", value, "Invalid value");
                _hoursTo = value;
            }
        }
    }

    /// <summary>
    /// Класс для хранения праздничных дней и часов, в которые действует повышенная расценка.
    /// </summary>
    public class OrderTaximeterHolidayRate
    {
        /// <summary>
        /// Month and Day default to 0 in their fields, which the setters would reject. An instance
        /// that never had them assigned therefore still reports 0.
        /// </summary>
        private int _day;
        private int _hoursFrom;
        private int _hoursTo;
        private int _month;

        /// <summary>
        /// Год.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Месяц.
        /// </summary>
        public int Month
        {
            get { return _month; }
            set
            {
                // Month is 1-based (1..12), unlike the 0-based hours below.
                if (value < 1 || value > 12) throw new ArgumentOutOfRangeException("Month", value, "Invalid value");
                _month = value;
            }
        }

        /// <summary>
        /// День.
        /// </summary>
        public int Day
        {
            get { return _day; }
            set
            {
                // Checked only against 1..31, not against the month or year, so a day such as 31
                // with month 2 is accepted here.
                if (value < 1 || value > 31) throw new ArgumentOutOfRangeException("Day", value, "Invalid value");
                _day = value;
            }
        }

        /// <summary>
        /// Время, от которого действует повышенная расценка.
        /// </summary>
        public int HoursFrom
        {
            get { return _hoursFrom; }
            set
            {
                // Same 0..23 hour rule as in OrderTaximeterTimeInterval.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursFrom", value, "Invalid value");
                _hoursFrom = value;
            }
        }

        /// <summary>
        /// Время, до которого действует повышенная расценка.
        /// </summary>
        public int HoursTo
        {
            get { return _hoursTo; }
            set
            {
                // Same 0..23 hour rule; the order of HoursFrom and HoursTo is not enforced.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursTo", value, "Invalid value");
                _hoursTo = value;
            }
        }

        /// <summary>
        /// Значение повышенной расценки.
        /// </summary>
        public double Rate { get; set; }
    }

    /// <summary>
    /// Класс для хранения дней недели и часов, в которые действует повышенная расценка.
    /// </summary>
    public class OrderTaximeterWeekdayRate
    {
        private int _hoursFrom;
        private int _hoursTo;

        /// <summary>
        /// День недели.
        /// </summary>
        public DayOfWeek Weekday { get; set; }

        /// <summary>
        /// Время, от которого действует повышенная расценка.
        /// </summary>
        public int HoursFrom
        {
            get { return _hoursFrom; }
            set
            {
                // Same 0..23 hour rule, applied per weekday.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursFrom", value, "Invalid value");
                _hoursFrom = value;
            }
        }

        /// <summary>
        /// Время, до которого действует повышенная расценка.
        /// </summary>
        public int HoursTo
        {
            get { return _hoursTo; }
            set
            {
                // Same 0..23 hour rule; HoursTo may be less than HoursFrom.
                if (value < 0 || value > 23) throw new ArgumentOutOfRangeException("HoursTo", value, "Invalid value");
                _hoursTo = value;
            }
        }

        /// <summary>
        /// Значение повышенной расценки.
        /// </summary>
        public double Rate { get; set; }
    }

    /// <summary>
    /// Класс для хранения параметров расчета источника заказа.
    /// </summary>
    public class OrderSourceSize
    {
        /// <summary>
        /// Источник заказа.
        /// </summary>
        public OrderSources Source { get; set; }

        /// <summary>
        /// Детализация источника.
        /// </summary>
        public OrderSourceDetails? SrcDetail { get; set; }

        /// <summary>
        /// Множитель.
        /// </summary>
        public double Rate { get; set; }

        /// <summary>
        /// Абсолютный размер расценки.
        /// </summary>
        public int Absolute { get; set; }
    }

    /// <summary>
    /// Класс для хранения чекпоинта для подачи.
    /// </summary>
    public class Checkpoint
    {
        /// <summary>
        /// Наименование.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Точка расположения.
        /// </summary>
        public Point Location { get; set; }
    }
}
