namespace WelviRex.App.Enums
{
    /// <summary>
    /// Статус сообщения
    /// </summary>
    public enum MessageStt
    {
        /// <summary>
        /// Создано
        /// </summary>
        Created,

        /// <summary>
        /// Отослано
        /// </summary>
        Sent,

        /// <summary>
        /// Ошибка доставки
        /// </summary>
        DeliveryError,

        /// <summary>
        /// Доставлено
        /// </summary>
        Delivered,

        /// <summary>
        /// Не доставлено
        /// </summary>
        NotDelivered
    }
}
