/*
 * Plain holder of car class, start point and taximeter flag.
 */
using WelviRex.App.Enums;

namespace WelviRex.Xchg
{
    public class NewOrder
    {
        public CarClasses CarClass;
        public Point StartPoint;
        public bool UseTaximeter;
    }
}
