/*
 * Top-level response body: the array of detected tables under the JSON key tables.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.PDF.TablesApi
{
    [Serializable]
    [DataContract]
    public class TablesApiCallResult
    {
        [DataMember(Name = "tables")]
        public TableMatch[] Tables { get; set; }
    }
}
