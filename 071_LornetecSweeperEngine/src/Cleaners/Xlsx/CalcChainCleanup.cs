/*
 * Deletes the workbook's calculation chain part, but only when the cleaning context marks the
 * chain as dirty.
 */
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx {
  internal static class CalcChainCleanup {
    public static void Apply(SpreadsheetDocument doc, XlsxCleaningContext ctx) {
      if (!ctx.CalcChainDirty) {
        return;
      }
      CalculationChainPart? chain = doc.WorkbookPart?.CalculationChainPart;
      if (chain is not null) {
        doc.WorkbookPart!.DeletePart(chain);
      }
    }
  }
}
