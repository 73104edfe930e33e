namespace WelviRex.App.Enums
{
    /// <summary>
    /// Статусные коды записей о диспетчерах
    /// </summary>
    public enum UserStt
    {
        /// <summary>
        /// Активный
        /// </summary>
        Active,

        /// <summary>
        /// Неактивный
        /// </summary>
        Inactive,
            
        /// <summary>
        /// Уволен
        /// </summary>
        Dismissed
    }
}
