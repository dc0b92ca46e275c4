/*
 * Data contract for a bulk comparison configuration: a version number, the output kind to produce,
 * and a list of old/new file path pairs, each pair being one comparison to run.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lornetec.CompareRunner;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing
{
    [Serializable]
    [DataContract]
    public class BulkCliFileCompare
    {
        [DataMember]
        public string Old { get; set; }

        [DataMember]
        public string New { get; set; }
    }

    [Serializable]
    [DataContract]
    public class BulkComparisonConfig
    {
        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public ComparisonOutput Output { get; set; }

        [DataMember]
        public IList<BulkCliFileCompare> Comparisons { get; set; }
    }
}
