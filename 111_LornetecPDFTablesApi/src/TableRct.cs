using System;
using System.Runtime.Serialization;

namespace Lornetec.PDF.TablesApi
{
    /// <summary>
    /// Coordinates are mapped from the service's x0/x1/y0/y1 fields, and each of the four is
    /// required in the response.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TableRct
    {
        /// <summary>Left X coordinate of table</summary>
        [DataMember(Name = "x0", IsRequired = true)]
        public float Left { get; set; }
        
        /// <summary>Right X coordinate of table</summary>
        [DataMember(Name = "x1", IsRequired = true)]
        public float Right { get; set; }
        
        /// <summary>Top Y coordinate of table</summary>
        [DataMember(Name = "y0", IsRequired = true)]
        public float Top { get; set; }
        
        /// <summary>Bottom Y coordinate of table</summary>
        [DataMember(Name = "y1", IsRequired = true)]
        public float Bottom { get; set; }
    }
}
