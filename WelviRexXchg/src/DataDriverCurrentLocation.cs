/*
 * Position report carrying the CurrentLocation and when it was Acquired. It also names the order
 * being executed and has flags for being near that order's start or its finish. Tag becomes
 * Tags.DriverCurrentLocation on serialization.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;
    using ManageLocation;

    public class DataDriverCurrentLocation : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverCurrentLocation.ToString();
        }

        #endregion

        public DateTime Acquired;

        public int ExecutedOrderId;

        public bool ExecutedOrderNearFinish;

        public bool ExecutedOrderNearStart;

        public CurrentLocation Location;
    }
}
