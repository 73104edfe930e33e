namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Opaque user data string stored for the driver.
    /// </summary>
    public class DataDriverUserData : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverUserData.ToString();
        }

        #endregion

        public string UserData;
    }
}
