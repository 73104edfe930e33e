namespace WelviRex.App.Enums
{
    /// <summary>
    /// Приоритет заказа
    /// </summary>
    public enum OrderPriority
    {
        /// <summary>
        /// Наинизший
        /// </summary>
        Minor = -2,

        /// <summary>
        /// Низкий
        /// </summary>
        Low,

        /// <summary>
        /// Обычный
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Высокий
        /// </summary>
        High,

        /// <summary>
        /// Наивысший
        /// </summary>
        Top,

        /// <summary>
        /// Срочно
        /// </summary>
        Urgent
    }
}
