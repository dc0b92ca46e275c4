/*
 * Options record whose read limits default to OpcReadLimits.Default and are passed to the OPC
 * package.
 */
using Lornetec.Opc;

namespace Lornetec.Docx.Model
{
  public sealed record DocxModelOpenOptions
  {
    public OpcReadLimits Limits { get; init; } = OpcReadLimits.Default;
  }
}
