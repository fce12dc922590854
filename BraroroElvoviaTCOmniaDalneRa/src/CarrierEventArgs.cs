/*
 * Event payload that hands the list of measurements raised by EventCarrier to its subscribers.
 */
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.DalneRa
{
	public class CarrierEventArgs : EventArgs
	{
		public CarrierEventArgs (IList<Rest.Models.DaltavanMeasurement> measurements) 
		{
			Measurements = measurements;
		}

		public IList<Rest.Models.DaltavanMeasurement> Measurements { get; }

	}
}
