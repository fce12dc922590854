/*
 * Describes a carrier that accepts batches of measurements through OnDataInbound and exposes a
 * DataInbound event with CarrierEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa
{
    public interface IEventCarrier
    {
        Task OnDataInbound(IList<DaltavanMeasurement> measurements);

        event EventHandler<CarrierEventArgs> DataInbound;

    }
}
