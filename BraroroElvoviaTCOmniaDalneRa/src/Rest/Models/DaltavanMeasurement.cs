/*
 * Describes one measurement as a link identifier, the time it was computed and an estimated speed,
 * as exchanged in JSON.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models
{
    #region Using Directives

    #endregion

    public class DaltavanMeasurement
    {
        #region Public Properties

        public int LinkId { get; set; }
        public DateTime RealTimeComputationTime { get; set; }
        public double RealTimeEstimatedSpeed { get; set; }

        #endregion
    }
}
