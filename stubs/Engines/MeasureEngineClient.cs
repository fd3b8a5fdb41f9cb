// Plain stand-in for the measure engine and the instrument behind it, which are not rebuilt here.
// Each blank or sample takes the next spectrum that its host queued and publishes the finished
// measurement on the event aggregator, with the settings it was sent in its WorkflowArgs, as the
// engine would. The values shown for it are worked out by the module's own extraction.
using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using NServiceKit.Text;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Utilities;
using Prism.Events;

namespace Pegasus.StandIns
{
    public class MeasureEngineClient : IMeasureEngineClient
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Queue<DataVector> _spectra = new Queue<DataVector>();

        public MeasureEngineClient(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The spectrum the instrument reads at the next blank or sample.
        /// </summary>
        public void QueueSpectrum(DataVector spectrum) => _spectra.Enqueue(spectrum);

        public void StartNucleicAcidBlankMeasurement(NucleicAcidSettings settings) => Measure("Blank", "Blank", "NucleicAcid", settings);

        public void StartNucleicAcidSampleMeasurement(string sampleName, NucleicAcidSettings settings) => Measure(sampleName, "Sample", "NucleicAcid", settings);

        public void StartMicroArrayBlankMeasurement(MicroArraySettings settings) => Measure("Blank", "Blank", "MicroArray", settings);

        public void StartMicroArraySampleMeasurement(string sampleName, MicroArraySettings settings) => Measure(sampleName, "Sample", "MicroArray", settings);

        private void Measure<TSettings>(string sampleName, string measurementType, string appType, TSettings settings) where TSettings : MeasurementSettings
        {
            if (_spectra.Count == 0)
            {
                throw new InvalidOperationException("The instrument has no spectrum to read.");
            }

            var workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(TypeSerializer.SerializeToString(settings));
            var measurement = new MeasurementTO
            {
                Id = Guid.NewGuid(),
                SampleName = sampleName,
                MeasurementType = measurementType,
                AppType = appType,
                AppTypeSearchable = settings.SearchableAppName,
                Spectrum = _spectra.Dequeue(),
                Blob = new Dictionary<string, object> { { "WorkflowArgs", TypeSerializer.SerializeToString(workflowArgs) } }.SerializeToBytes()
            };
            _eventAggregator.GetEvent<PubSubEvent<ISampleMeasurementProgressEvent>>().Publish(new SampleMeasurementProgressEvent(measurement));
        }

        private class SampleMeasurementProgressEvent : ISampleMeasurementProgressEvent
        {
            public SampleMeasurementProgressEvent(MeasurementTO measurement)
            {
                Measurement = measurement;
            }

            public MeasurementTO Measurement { get; }
        }
    }
}
