/*
 * SOS data: coordinates, optional acquisition time, text and a call-request flag.
 */
namespace WelviRex.Xchg
{
    using System;

    public class SOSDataBlock
    {
        public Point Coordinates;

        public DateTime? GeoPosAcquisition;

        public string MessageText;

        public bool RequestCall;
    }
}
