/*
 * Carries two on/off switches for a PDF compare, and can be serialized either as a data contract
 * or with binary serialization.
 */
using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public class PdfCompareSettings
{
    [DataMember]
    public bool HeaderFooterEnabled { get; set; }

    [DataMember]
    public bool DetectMovesEnabled { get; set; }
}
