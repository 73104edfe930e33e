namespace WelviRex.App.Enums
{
    /// <summary>
    /// Values are implicit: iOS 0, Android 1, WindowsPhone 2.
    /// </summary>
    public enum PushNotificationDeviceType
    {
        iOS,
        Android,
        WindowsPhone
    }
}
