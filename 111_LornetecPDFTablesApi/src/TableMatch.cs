/*
 * Describes one table returned by the Tables API as a data contract: the page it is on, a float
 * score and its rectangle, all three marked required.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.PDF.TablesApi
{
    [Serializable]
    [DataContract]
    public class TableMatch
    {
        [DataMember(Name = "page_index", EmitDefaultValue = true, Order = 0, IsRequired = true)]
        public int PageIndex { get; set; }

        [DataMember(Name = "score", EmitDefaultValue = true, Order = 0, IsRequired = true)]
        public float Score { get; set; }
        
        [DataMember(Name = "rectangle", EmitDefaultValue = true, Order = 0, IsRequired = true)]
        public TableRct Rectangle { get; set; }
    }
}
