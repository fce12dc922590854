/*
 * Publishes measurements to the message broker and keeps the ones that could not be sent in a
 * repository so they can be retried. Lists raised through the shared event carrier are checked for
 * UTC times, converted using the status map's asset, and pushed to a real-time or a recovery
 * topic; the ones that fail are stored. A timer reloads all stored rows, tries them again and
 * deletes the rows the recovery pass reports back. Conversion turns one measurement into a
 * collection of speed and travel-time samples, with optional harmonised, assigned and predicted
 * copies switched on by configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.DalneRa.Configuration;
using Braroro.Elvovia.TC.Omnia.DalneRa.Data;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Tasks
{
	public class MeasurementAdapter : HostedServiceBase
	{
		private readonly IMessageBroker messageBroker;
		private readonly IMeasurementAdapterConfig config;
		private readonly IEventCarrier eventCarrier;
		private readonly IMeasurementRepository measurementRepository;
		private readonly IStatusMap statusMap;


		public MeasurementAdapter (IMessageBroker messageBroker, IMeasurementAdapterConfig config, IEventCarrier eventCarrier, IMeasurementRepository measurementRepository, IStatusMap statusMap)
		{
			this.messageBroker = messageBroker ?? throw new ArgumentNullException (nameof (messageBroker));
			this.config = config ?? throw new ArgumentNullException (nameof (config));
			this.eventCarrier = eventCarrier ?? throw new ArgumentNullException (nameof (eventCarrier));
			this.measurementRepository = measurementRepository ?? throw new ArgumentNullException (nameof (measurementRepository));
			this.statusMap = statusMap ?? throw new ArgumentNullException (nameof (statusMap));
		}

		/// <summary>
		/// When the adapter is disabled, neither the timer nor the event subscription is set up, so
		/// it does nothing. Otherwise the timer is started with config.Timer, and the handler
		/// processes each inbound list.
		/// </summary>
		protected override Task ExecuteAsync (CancellationToken cancellationToken)
		{
			if (!config.Enabled)
			{
				return Task.CompletedTask;
			}
			this.StartTimer (this.config.Timer);

			eventCarrier.DataInbound += OnDataInbound;

			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs on each timer tick. The recovery pass sends the stored rows first, and only the
		/// rows it returns are deleted afterwards.
		/// </summary>
		protected override void OnTimerElapsed (object state)
		{
			Logger.Debug ("Recovery - Starting DataRecovery...");
			DeleteMeasurement (RecoveryConvertingAndPushingMeasurements ());
		}

		private void OnDataInbound (object sender, CarrierEventArgs e)
		{
			SendMeasurements (e.Measurements);
		}

		/// <summary>
		/// Persists the measurements that failed to send by copying link id, computation time and
		/// speed into new persistence rows. A null or empty list writes nothing. The timer's
		/// recovery pass picks the stored rows up again.
		/// </summary>
		private void StoreMeasurement (IList<DaltavanMeasurement> measurements)
		{
			if ((measurements == null) || (measurements.Count == 0))
			{
				return;
			}

			Logger.Info ("Saving measurements...");
			var daltavanMeasurements = new List<DaltavanMeasurementPersistance>();
			foreach (var measure in measurements)
			{
				daltavanMeasurements.Add(new DaltavanMeasurementPersistance()
				{
					LinkId = measure.LinkId,
					RealTimeComputationTime = measure.RealTimeComputationTime,
					RealTimeEstimatedSpeed = measure.RealTimeEstimatedSpeed
				});
			}

			measurementRepository.Create (daltavanMeasurements);

			Logger.Info($"{measurements.Count} measurements stored");
		}

		/// <summary>
		/// Inbound path: push every measurement, then store only the ones that came back unsent.
		/// </summary>
		private void SendMeasurements (IList<DaltavanMeasurement> measurements)
		{
			this.StoreMeasurement(this.ConvertingAndPushingMeasurements(measurements));
		}

		/// <summary>
		/// Returns the measurements to keep for a retry: those whose conversion gave null, whose
		/// Send returned false, or that threw.
		/// </summary>
		private IList<DaltavanMeasurement> ConvertingAndPushingMeasurements(IList<DaltavanMeasurement> measurements)
		{
			int sentRealTime = 0;
			int sentRecovery = 0;
			int ignored = 0;
			var notSend = new List<DaltavanMeasurement>();

			Logger.Info ($"Converting and pushing {measurements.Count} measurements...");
			foreach (var measurement in measurements)
			{
				// Non-UTC measurements are counted as ignored and are left out of the returned
				// list, so they are neither sent nor stored.
				if (measurement.RealTimeComputationTime.Kind != DateTimeKind.Utc)
				{
					Logger.Debug ("Measurement from asset {0} ignored. Datetime is not UTC", measurement.LinkId);
					ignored++;
					continue;
				}

				try
				{
					var elvoviaMeasurement = this.ConvertMeasurement (measurement);
					if (elvoviaMeasurement != null)
					{

						//Publish to the right Topic
						var deltaTimeComputation = Clock.Now - measurement.RealTimeComputationTime;
						// The measurement's age picks the topic. One computed 3 minutes ago gives
						// 3 < 5 and goes to the real-time topic; one computed 7 minutes ago goes
						// to the recovery topic.
						string topic = (deltaTimeComputation.TotalMinutes < 5) ? config.RealTimeTopic : config.RecoveryTopic;
						// When Send returns false, the measurement counts as not sent and is kept
						// for storage.
						if (elvoviaMeasurement != null && messageBroker.Send (topic, elvoviaMeasurement))
						{
							Logger.Debug ($"Measurement with External DaltavanId {measurement.LinkId} sent on queue \"{topic}\" .");
							if (topic == config.RealTimeTopic)
							{
								sentRealTime++;
							}
							else
							{
								sentRecovery++;
							}
						}
						else
						{
							notSend.Add (measurement);
						}
					}
					else
					{
						notSend.Add (measurement);
					}
				}
				catch (Exception e)
				{
					Logger.Warn ($"Measurement associated to Link {measurement.LinkId} not sent: {e.Message}");
					notSend.Add (measurement);
				}
			}

			Logger.Info ($"{ignored} Measurements ingored");
			Logger.Info ($"{sentRealTime} Measurements sent on RealTime");
			Logger.Info ($"{sentRecovery} Measurements sent on Recovery");
			Logger.Info ($"{notSend.Count} Measurements not sent");

			return notSend;
		}

		/// <summary>
		/// Returns the rows to delete. These are the sent rows plus the rows that failed to convert
		/// or threw, so only rows whose Send returned false stay for the next tick.
		/// </summary>
		private IList<DaltavanMeasurementPersistance> RecoveryConvertingAndPushingMeasurements()
		{
			var deletedMeasure = new List<DaltavanMeasurementPersistance>();
			var measurements = measurementRepository.GetAll();
			// A null or empty result returns an empty list, which DeleteMeasurement skips.
			// Otherwise the sequence is enumerated by Count() here, again in the log line, and
			// again in the loop.
			if ((measurements == null) || (measurements.Count() == 0))
			{
				return deletedMeasure;
			}

			int sentRealTime = 0;
			int sentRecovery = 0;
			int notSend = 0;

			Logger.Info ($"Recovery - Converting and pushing {measurements.Count()} measurements...");
			foreach (DaltavanMeasurementPersistance measurement in measurements)
			{
				try
				{
					MeasurementCollection elvoviaMeasurement = ConvertMeasurement (measurement);
					
					//Publish to the right Topic
					if (elvoviaMeasurement != null)
					{
						TimeSpan deltaTimeComputation = Clock.Now - measurement.RealTimeComputationTime;
						string topic = (deltaTimeComputation.TotalMinutes < 5) ? config.RealTimeTopic : config.RecoveryTopic;
						if (elvoviaMeasurement != null && messageBroker.Send (topic, elvoviaMeasurement))
						{
							Logger.Debug ($"Recovery - Measurement with External DaltavanId {measurement.LinkId} sent on queue \"{topic}\" .");
							deletedMeasure.Add (measurement);
							if (topic == config.RealTimeTopic)
							{
								sentRealTime++;
							}
							else
							{
								sentRecovery++;
							}
						}
						else
						{
							notSend++;
						}
					}
					else
					{
						notSend++;
						// if message cannont be converted, it will be never deleted from the DB and a error message will be repeated each time!
						deletedMeasure.Add (measurement);
					}
				}
				catch (Exception e)
				{
					Logger.Warn ($"Measurement associated to Link {measurement.LinkId} not sent: {e.Message}");
					// Rows that throw are deleted as well, so they are not retried.
					deletedMeasure.Add (measurement);
					notSend++;
				}
			}

			Logger.Info ($"Recovery - {sentRealTime} Measurements sent on RealTime");
			Logger.Info ($"Recovery - {sentRecovery} Measurements sent on Recovery");
			Logger.Info ($"Recovery - {notSend} Measurements not sent");
			Logger.Info ($"Recovery - {deletedMeasure.Count} Measurements deleted");
			return deletedMeasure;
		}

		/// <summary>
		/// Looks the link up as a DaltavanLink asset, then builds the sample collection. The
		/// collection is returned even when none of its measurements gained samples, and callers
		/// still send it.
		/// </summary>
		private MeasurementCollection ConvertMeasurement (DaltavanMeasurement daltavanMeasurement)
		{
			// The link is looked up as an external key of type DaltavanLink. A missing asset or one
			// with an empty Uid yields null, which callers count as not sent.
			Asset asset = statusMap.Asset.Get (new AssetExternalKey(daltavanMeasurement.LinkId.ToString(), null, AssetType.DaltavanLink));
			if ((asset == null) || string.IsNullOrEmpty (asset.Uid))
			{
				Logger.Debug ($"Error converting DaltavanId {daltavanMeasurement.LinkId}");
				return null;
			}

			// The asset's Length parameter feeds the travel time; a length of zero turns the
			// travel time off.
			double length = asset.GetParameterValue<double>("Length");
			double speedValue = daltavanMeasurement.RealTimeEstimatedSpeed; //Km per Hour
			// 3.6 converts km/h to m/s, so with Length in metres the result is in seconds: 1000 *
			// 3.6 / 60 = 60 s. A zero length or a non-positive speed gives -1, which
			// CreateDaltavanMeasurement skips.
			double travelTimeValue = (length == 0 || speedValue <= 0) ? -1 : (length*3.6/speedValue); //Seconds
			
			DateTime computationTime = daltavanMeasurement.RealTimeComputationTime;
			// The measurement time is the moment of processing, while the samples carry the
			// computation time.
			DateTime measurementTime = Clock.Now;

			var measurements = new MeasurementCollection()
			{
				Items = new List<Measurement>()
			};

			//Realtime
			Measurement realTimeMeasurement = this.CreateDaltavanMeasurement (asset.Uid, measurementTime, computationTime, DataSourceType.Realtime, 60, speedValue, travelTimeValue);
			// A measurement is added only if it produced at least one sample. A negative speed,
			// which also gives a travel time of -1, produces none.
			if (realTimeMeasurement.Samples.Count > 0) 
			{
				measurements.Items.Add(realTimeMeasurement);
			}
			//Harmonized
			if (config.SimulateHarmonized)
			{
				var harmonizedMeasurement = this.CreateDaltavanMeasurement (asset.Uid, measurementTime, computationTime, DataSourceType.Harmonised, 300, speedValue, travelTimeValue);
				if (harmonizedMeasurement.Samples.Count > 0) 
				{
					measurements.Items.Add(harmonizedMeasurement);
				}
			}

			// Assigned
			if(config.SimulateAssigned)
			{
				var assignedMeasurement = this.CreateDaltavanMeasurement (asset.Uid, measurementTime, computationTime, DataSourceType.Computed, 3600, speedValue, travelTimeValue);
				if (assignedMeasurement.Samples.Count > 0) 
				{
					measurements.Items.Add(assignedMeasurement);
				}
			}

			// The predicted copies reuse the same values, with sample times shifted 15 and 30
			// minutes past the computation time, and both are typed Computed.
			if(config.SimulatePredicted)
			{
				// Predicted t = 15
				var computedMeasurement = this.CreateDaltavanMeasurement (asset.Uid, measurementTime, computationTime.AddMinutes(15), DataSourceType.Computed, 900, speedValue, travelTimeValue);
				if (computedMeasurement.Samples.Count > 0) 
				{
					measurements.Items.Add(computedMeasurement);
				}
				// Predicted t = 30
				var predictedMeasurement = this.CreateDaltavanMeasurement (asset.Uid, measurementTime, computationTime.AddMinutes(30), DataSourceType.Computed, 900, speedValue, travelTimeValue);
				if (predictedMeasurement.Samples.Count > 0) 
				{
					measurements.Items.Add(predictedMeasurement);
				}
			}

			return measurements;
		}

		/// <summary>
		/// Builds one measurement for the asset with up to two samples, speed in km/h and travel
		/// time in seconds. Both samples share owner, source type, sample time, accuracy and
		/// period.
		/// </summary>
		private Measurement CreateDaltavanMeasurement(string assetUid, DateTime measurementTime, DateTime sampleTime, DataSourceType dataSourceType, int period, double speedValue, double travelTimeValue)
		{
			Measurement measurement = new Measurement
			{
				MeasurementTime = measurementTime,
				AssociatedAsset = assetUid,
				Type = MeasurementType.Statistics,
				Samples = new List<Sample>(),
			};

			// A speed of zero still yields a speed sample, even though its travel time is -1 and
			// is left out.
			if (speedValue >= 0)
			{
				Sample sampleSpeed = new Sample
				{
					Origin = new DataSource
					{
						Owner = "DALTAVAN",
						Type = dataSourceType
					},
					SampleTime = sampleTime,
					Type = new SampleTypeInfo
					{
						Type = SampleType.Speed,
						Unit = SampleUnitType.KilometresPerHour
					},
					Accuracy = 100,
					Period = period,
					Value = speedValue
				};
				measurement.Samples.Add (sampleSpeed);
			}

			if (travelTimeValue >= 0)
			{
				Sample sampleTravelTime = new Sample
				{
					Origin = new DataSource
					{
						Owner = "DALTAVAN",
						Type = dataSourceType
					},
					SampleTime = sampleTime,
					Type = new SampleTypeInfo
					{
						Type = SampleType.TravelTime,
						Unit = SampleUnitType.Seconds
					},
					Accuracy = 100,
					Period = period,
					Value = travelTimeValue
				};
				measurement.Samples.Add (sampleTravelTime);
			}
			return measurement;
		}

		/// <summary>
		/// Expects a non-null list, and the recovery pass always returns one. An empty list skips
		/// the repository call.
		/// </summary>
		private void DeleteMeasurement (IList<DaltavanMeasurementPersistance> measurements)
		{
			if (measurements.Count == 0)
			{
				return;
			}
			Logger.Info ("Recovery - Deleting Measurements from DB...");
			measurementRepository.Delete (measurements);
			Logger.Info ($"Recovery - {measurements.Count} Measurements deleted from DB");
		}

		/// <summary>
		/// Unsubscribes from the singleton carrier after base disposal, so the carrier no longer
		/// holds a reference to this adapter or calls it.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if(eventCarrier!=null)
			{
				eventCarrier.DataInbound -= OnDataInbound;
			}
		}
	}
}
