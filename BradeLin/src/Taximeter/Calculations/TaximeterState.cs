namespace BradeLin.Taximeter.Calculations
{
    /// <summary>
    /// Lifecycle of a fare calculation, from not started through running or paused to finished.
    /// </summary>
    public enum TaximeterState
    {
        /// <summary>
        /// Изначальное состояние
        /// </summary>
        NotRunning,
        /// <summary>
        /// ожидается включение расчётов
        /// </summary>
        CannotRunning,
        /// <summary>
        /// В работе
        /// </summary>
        Running,
        /// <summary>
        /// В расчёте, но на паузе
        /// </summary>
        Paused,
        /// <summary>
        /// Завершён расчёт
        /// </summary>
        Finished
    }
}
