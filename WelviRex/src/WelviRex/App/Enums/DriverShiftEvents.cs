namespace WelviRex.App.Enums
{
    /// <summary>
    /// События смены водителя
    /// </summary>
    public enum DriverShiftEvents
    {
        /// <summary>
        /// открытие
        /// </summary>
        Opening,

        /// <summary>
        /// изменение
        /// </summary>
        Change,

        /// <summary>
        /// закрытие
        /// </summary>
        Closure,

        /// <summary>
        /// потерян коннект
        /// </summary>
        ConnectionLost,

        /// <summary>
        /// коннект восстановлен
        /// </summary>
        ConnectionEstablished,

        /// <summary>
        /// Values 5 to 7 share names with DriverApplicationExitCause 0 to 2, so an int cast between
        /// the two enums gives the wrong member.
        /// </summary>
        ApplicationExited, 

        ApplicationClosed,
        
        GpsTurnedOff,

        /// <summary>
        /// Has no DriverApplicationExitCause counterpart.
        /// </summary>
        ApplicationOpened,

        /// <summary>
        /// Водитель установлен в стоп
        /// </summary>
        SetToStop,

        /// <summary>
        /// Водителя сняли со стопа
        /// </summary>
        LeaveStop,
    }
}
