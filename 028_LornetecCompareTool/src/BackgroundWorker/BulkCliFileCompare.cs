/*
 * Serializable data contract for one bulk comparison pair. The Old and New paths are plain get/set
 * properties with no checks, so either may be null after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.BackgroundWorker
{

    [Serializable]
    [DataContract]
    public class BulkCliFileCompare
    {
        private string _old;
        private string _new;

        [DataMember]
        public string Old
        {
            get
            {
                return _old;
            }
            set
            {
                _old = value;
            }
        }
        [DataMember]
        public string New
        {
            get
            {
                return _new;
            }
            set
            {
                _new = value;
            }
        }
    }
}
