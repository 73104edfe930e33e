namespace WelviRex.App.Enums
{
    /// <summary>
    /// Системы пополнения счетов через платёжные терминалы
    /// </summary>
    public enum PaymentTerminalSystems
    {
        /// <summary>
        /// NonStop 24
        /// </summary>
        NonStop24,

        /// <summary>
        /// Platezhka
        /// </summary>
        Platezhka,

        /// <summary>
        /// Kassa 24
        /// </summary>
        Kassa24,

        /// <summary>
        /// iBox
        /// </summary>
        iBox,

        /// <summary>
        /// EasyPay
        /// </summary>
        EasyPay,

        /// <summary>
        /// CityPay
        /// </summary>
        CityPay,

        /// <summary>
        /// Privat24
        /// </summary>
        Privat24
    }
}
