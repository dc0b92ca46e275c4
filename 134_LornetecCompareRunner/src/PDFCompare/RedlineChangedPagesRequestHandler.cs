/*
 * Finds the pages of a redline PDF that show any of the text colours configured for deletions,
 * insertions, move-from and move-to. The request is checked first. The colours are then gathered
 * into a set and passed with the PDF path to PdfColouredContentFinder, whose page indices become
 * the response list.
 */
#nullable enable
using Lornetec.CompareRunner.Messages;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Diagnostics;
using System.Drawing;

namespace Lornetec.CompareRunner.PDFCompare {
    /// <summary>
    /// RedlineChangedPagesRequestHandler handles the work delegated by DocxRedlineChangedPagesRequest.
    ///  
    /// As described in the DocxRedlineChangedPagesRequest, it identifies pages which contain
    /// the Redline changes by identifying pages with content matching
    /// the redline change colour codes.
    /// </summary>
    public static class RedlineChangedPagesRequestHandler {
        public static DocxRedlineChangedPagesResponse HandleRedlineChangedPagesRequest(DocxRedlineChangedPagesRequest request) {
            // Requires a ContextId and a non-empty RedlineFilePath before the PDF is opened.
            AssertRequestIsValid(request);

            var colours = DetermineColoursFromRedlineSettings(request.RedlineSettings);

            var changedPages = PdfColouredContentFinder
                .FindPagesWithColouredContent(request.RedlineFilePath, colours);

            return new DocxRedlineChangedPagesResponse(request) {
                ChangedPagesList = changedPages.ToList()
            };
        }

        private static void AssertRequestIsValid(
            DocxRedlineChangedPagesRequest request) {
            Assert.That(request.ContextId != null,
                $"{nameof(DocxRedlineChangedPagesRequest)} requires a ContextId.");
            Assert.That(!string.IsNullOrEmpty(request.RedlineFilePath),
                $"{nameof(DocxRedlineChangedPagesRequest)} requires a redline pdf. XXX{request.RedlineFilePath}");
        }

        /// <summary>
        /// Colours left null in the settings are dropped, and equal colours collapse in the set, so
        /// insertion and move-to sharing one colour give a single entry. If all four are null, the
        /// set is empty and no page can match.
        /// </summary>
        private static HashSet<Color> DetermineColoursFromRedlineSettings(Docx.Common.Settings.RedlineSettings docxRedlineSettings) {
            return new[]
                {
                    docxRedlineSettings.TextDeletion.TextColor,
                    docxRedlineSettings.TextInsertion.TextColor,
                    docxRedlineSettings.TextMoveFrom.TextColor,
                    docxRedlineSettings.TextMoveTo.TextColor,
                }.Where(c => c is not null)
                .Select(c => (Color)c!).ToHashSet();
        }
    }
}
