/*
 * Supplies no Excel comparison license name: Value is always null.
 */
#nullable enable

using Lornetec.CompareRunner;
using Lornetec.Licensing;

namespace Lornetec.CompareTool.CompareSelector;

public class ExcelComparisonLicenseNameProvider : IExcelComparisonLicenseNameProvider
{
    public string? Value => null;
}
