namespace WelviRex.App.Enums
{
    /// <summary>
    /// Роли пользователя
    /// </summary>
    public enum UserRoles
    {
        /// <summary>
        /// Администратор системы
        /// </summary>
        SysAdmin,

        /// <summary>
        /// Администратор службы заказа
        /// </summary>
        ServiceAdmin,

        /// <summary>
        /// Директор
        /// </summary>
        Director,

        /// <summary>
        /// Диспетчер
        /// </summary>
        Dispatcher,

        /// <summary>
        /// Оператор
        /// </summary>
        Operator,

        /// <summary>
        /// Бухгалтер
        /// </summary>
        Bookkeeper,

        /// <summary>
        /// Оператор техподдержки
        /// </summary>
        TechSupport,

        /// <summary>
        /// Специалист по биржам
        /// </summary>
        ExchangesAdmin,

        /// <summary>
        /// Администратор регистратуры
        /// </summary>
        RegistrationAdmin,

        /// <summary>
        /// Механик
        /// </summary>
        Mechanic,
    }
}
