using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Core.Messaging
{
    /// <summary>
    /// Sends measurements to the measure engine; each finished blank or sample comes back as an
    /// ISampleMeasurementProgressEvent on the event aggregator.
    /// </summary>
    public interface IMeasureEngineClient
    {
        void StartNucleicAcidBlankMeasurement(NucleicAcidSettings settings);

        void StartNucleicAcidSampleMeasurement(string sampleName, NucleicAcidSettings settings);

        void StartMicroArrayBlankMeasurement(MicroArraySettings settings);

        void StartMicroArraySampleMeasurement(string sampleName, MicroArraySettings settings);
    }

    /// <summary>
    /// The data engine keeps the measurements; its query answers come back as IDyeQueryResponseEvent
    /// and IMicroArrayQueryResponseEvent on the event aggregator.
    /// </summary>
    public interface IDataEngineClient
    {
        void QueryDyes();

        void QueryMicroarraies();

        void UpdateMeasurementBlobData(Guid measurementId, Dictionary<string, object> blobData);
    }

    public interface ISignatureEngineClient
    {
    }

    public interface IInstrumentConfigClient
    {
    }
}

namespace NanoDropOne.Clients.Core.Interfaces.Security
{
    public interface ISecurityService
    {
    }
}

namespace EvbeRenOne.Clients.Core.Interfaces
{
}
