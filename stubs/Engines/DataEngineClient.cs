// Plain stand-in for the data engine, a server that is not rebuilt here. It keeps measurement blobs
// in memory and answers the dye and microarray queries by publishing the lists its host gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;

namespace Pegasus.StandIns
{
    public class DataEngineClient : IDataEngineClient
    {
        private readonly IEventAggregator _eventAggregator;

        public DataEngineClient(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public List<Dye> Dyes { get; } = new List<Dye>();

        public List<MicroArrayData> MicroArraies { get; } = new List<MicroArrayData>();

        public Dictionary<Guid, Dictionary<string, object>> Blobs { get; } = new Dictionary<Guid, Dictionary<string, object>>();

        public void QueryDyes() => _eventAggregator.GetEvent<PubSubEvent<IDyeQueryResponseEvent>>().Publish(new QueryResponse { Dyes = Dyes.ToList() });

        public void QueryMicroarraies() => _eventAggregator.GetEvent<PubSubEvent<IMicroArrayQueryResponseEvent>>().Publish(new QueryResponse { MicroArraies = MicroArraies.ToList() });

        public void UpdateMeasurementBlobData(Guid measurementId, Dictionary<string, object> blobData) => Blobs[measurementId] = new Dictionary<string, object>(blobData);

        private class QueryResponse : IDyeQueryResponseEvent, IMicroArrayQueryResponseEvent
        {
            public List<Dye> Dyes { get; set; }

            public List<MicroArrayData> MicroArraies { get; set; }
        }
    }

    /// <summary>
    /// Plain stand-in for the signature engine client, which this module hands on but never calls.
    /// </summary>
    public class SignatureEngineClient : ISignatureEngineClient
    {
    }
}
