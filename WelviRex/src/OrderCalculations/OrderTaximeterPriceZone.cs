/*
 * Describes a named price zone whose area is made of point regions.
 */
using System.Collections.Generic;
using WelviRex;

namespace OrderCalculations
{
    public class OrderTaximeterPriceZone
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Each array holds the points of one region, so one zone can span several regions.
        /// </summary>
        public List<WelviRex.Point[]> Regions { get; set; }
    }

}
