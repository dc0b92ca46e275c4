/*
 * Serializable data contract for a bulk comparison index: a Version number, the ComparisonOutput
 * to use, and the list of Old/New pairs as BulkCliFileCompare entries. All three are plain
 * DataMember properties with no validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.BackgroundWorker
{
    [Serializable]
    [DataContract]
    public class BulkCliIndexFile
    {
        private int _version;
        private ComparisonOutput _output;
        private IList<BulkCliFileCompare> _comparisons;

        [DataMember]
        public int Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        [DataMember]
        public ComparisonOutput Output
        {
            get
            {
                return _output;
            }
            set
            {
                _output = value;
            }
        }

        /// <summary>
        /// Nothing here creates the list, so it is null unless it is set or deserialized.
        /// </summary>
        [DataMember]
        public IList<BulkCliFileCompare> Comparisons
        {
            get
            {
                return _comparisons;
            }
            set
            {
                _comparisons = value;
            }
        }
    }
}
