/*
 * Seven cover fields, each pinned to an explicit, stable numeric value.
 */
namespace Lornetec.Bind.Pdf.Assemble;

public enum CoverField
{
    Court = 0,
    CaseNumber = 1,
    CaseTitle = 2,
    Parties = 3,
    Hearing = 4,
    BundleTitle = 5,
    PreparedBy = 6,
}
