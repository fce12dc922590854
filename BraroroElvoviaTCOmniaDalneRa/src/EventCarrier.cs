/*
 * Passes measurement lists to subscribers synchronously: handlers run on the caller's thread
 * before the completed task returns, and nothing happens when there are no subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa
{
	public class EventCarrier : IEventCarrier
	{
		public event EventHandler<CarrierEventArgs> DataInbound;

		public Task OnDataInbound (IList<Rest.Models.DaltavanMeasurement> measurements)
		{
			DataInbound?.Invoke (this, new CarrierEventArgs (measurements));

			return Task.CompletedTask;
		}
	}
}
