/*
 * Order message whose callbacks hide DataOrder's with new. Serializing first runs the base step
 * that drops To, then stamps Tags.OrderAppointedToDriver. Deserializing runs only the base rebuild
 * of To and LastUpdated.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataOrderAppointedToDriver : DataOrder
    {
        #region Serialization callback methods

        [OnSerializing]
        internal new void OnSerializingMethod(StreamingContext context)
        {
            base.OnSerializingMethod(context);

            Tag = Tags.OrderAppointedToDriver.ToString();
        }

        [OnDeserialized]
        internal new void OnDeserializedMethod(StreamingContext context)
        {
            base.OnDeserializedMethod(context);
        }

        #endregion
    }
}
