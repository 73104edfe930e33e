namespace OrderCalculations
{
    /// <summary>
    /// Undefined is 0, so a default-initialized SegmentType reads as Undefined. Every member has an
    /// explicit number, so the values stay fixed if members are reordered, and a new member needs a
    /// number not yet used.
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// Сегмент не определён
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Рабочая смена | Взятие заказа | Установка водителя в старт | 
        /// Досрочное завершение заказа до фактического исполнения
        /// </summary>
        Start = 1,
        /// <summary>
        /// Окончание движения | Установка водителя в финиш
        /// Завершение заказа
        /// </summary>
        Stop = 2,
        /// <summary>
        /// Остановка без работы приложения
        /// </summary>
        Pause = 3,
        /// <summary>
        /// Выполнение заказа
        /// </summary>
        Riding = 4,
        /// <summary>
        /// Параметр для вычисления добавочных пятиминуток
        /// </summary>
        Standby = 5,
        /// <summary>
        /// Параметр для выбора режима таксометра для заказов с предварительным расчётом:
        /// выбор выполняется водителем вручную
        /// </summary>
        TariffManualSelection = 6,
        /// <summary>
        /// Начисление разрешительных сборов
        /// </summary>
        ProvisionAddition = 7,
        /// <summary>
        /// Вычитание разрешительных сборов (коррекция)
        /// </summary>
        ProvisionDeletion = 8
    }
}
