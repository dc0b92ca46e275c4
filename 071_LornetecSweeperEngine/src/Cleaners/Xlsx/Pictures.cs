using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Removes pictures from the spreadsheet.
/// </summary>
internal sealed class Pictures : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        var allPictures = AllPictures(doc);
        foreach (var pictureInfo in allPictures)
        {
            report.Add(new MetadataEntry.Picture(pictureInfo.DisplayName));
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        // The list is built first because AllPictures reads the drawing lazily, and the loop below
        // removes elements from that drawing.
        var allPictures = AllPictures(doc).ToList();
        var removedParts = new List<(DrawingsPart DrawingsPart, ImagePart? Part)>();
        foreach (var pictureInfo in allPictures)
        {
            var entry = new MetadataEntry.Picture(pictureInfo.DisplayName);
            var action = policy.GetAction(report.Path, entry);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                // StringReplace is handled the same way as Remove.
                case CleaningAction.StringReplace: // There is no point in string replace for a picture.
                    // Pictures whose embed id is missing or doesn't resolve to an image part have
                    // no part to delete, but their anchor is still removed.
                    if (pictureInfo.Part != null)
                    {
                        removedParts.Add((pictureInfo.DrawingsPart, pictureInfo.Part));
                    }

                    // This call removes an element itself when it finds an anchor or container
                    // ancestor. The picture is removed here only when no such ancestor exists.
                    if (!HasMultipleTopLevelAnchors(pictureInfo.Picture))
                    {
                        pictureInfo.Picture.Remove();
                    }

                    break;
                default:
                    throw new InvalidOperationException($"Unexpected action for pictures: {action.GetType().Name}");
            }
            
            // Every picture is recorded, including preserved ones, together with the action the
            // policy chose.
            report.Add(entry, action);
        }

        // An image part is deleted only when no remaining picture in the same drawing still uses it.
        var remainingParts = AllPictures(doc).Select(p => (p.DrawingsPart, p.Part)).ToList();
        foreach (var (drawingsPart, part) in removedParts.Distinct())
        {
            if (part != null && !remainingParts.Contains((drawingsPart, part)))
            {
                XmlHelpers.TryDeletePart(drawingsPart, part);
            }
        }
    }

    /// <summary>
    /// Yields information about every picture in the specified document.
    /// </summary>
    /// <param name="doc">The document to search.</param>
    /// <returns>Information about every picture in the specified document.</returns>
    private static IEnumerable<PictureInfo> AllPictures(SpreadsheetDocument doc)
    {
        var allWorksheetParts = doc.WorkbookPart?.WorksheetParts ?? [];
        foreach (var worksheetPart in allWorksheetParts)
        {
            var drawingsPart = worksheetPart.DrawingsPart;
            if (drawingsPart?.WorksheetDrawing is null)
            {
                continue;
            }

            var allPictures = drawingsPart.WorksheetDrawing.Descendants<Picture>();
            foreach (var picture in allPictures)
            {
                // The blip's embed attribute holds the relationship id that links the drawing to
                // its image part.
                var rId = picture.BlipFill?.Blip?.Embed?.Value;

                ImagePart? part = null;
                if (!string.IsNullOrEmpty(rId))
                {
                    try
                    {
                        // The cast gives null when the id resolves to a part that is not an image.
                        part = drawingsPart.GetPartById(rId) as ImagePart;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // The relationship id is empty or not valid
                        part = null;
                    }
                }

                var displayName = picture.NonVisualPictureProperties?.NonVisualDrawingProperties?.Name?.Value;
                if (displayName is null)
                {
                    // The fallback order is the drawing's own name, then the image part's URI,
                    // then "Picture".
                    displayName = part?.Uri.ToString() ?? "Picture";
                }

                yield return new PictureInfo(drawingsPart, picture, part, displayName);
            }
        }
    }

    
    /// <summary>
    /// Returns if the picture has multiple top-level anchors.
    /// </summary>
    /// <param name="element">The picture element to inspect.</param>
    /// <returns>True if it has multiple top-level anchors.</returns>
    private static bool HasMultipleTopLevelAnchors(OpenXmlElement element)
    {
        // This method has side effects despite its name. Callers must not remove the picture again
        // when it returns true.
        var current = element;

        // Go up the tree until we find an anchor object.
        while (current.Parent is not null)
        {
            var parent = current.Parent;
            // When the parent is an anchor or graphic frame, the whole anchor is removed, so the
            // picture goes with it.
            if (parent is TwoCellAnchor or OneCellAnchor or AbsoluteAnchor or GraphicFrame) // Has multiple top-level anchors
            {
                // Remove the anchor object to make these top-level.
                current.Parent.Remove();
                return true;
            }
            if (parent is WorksheetDrawing or GroupShape) // Reached the top or a group, found only one anchor.
            {
                // When the walk reaches the drawing root or a group, only the element below that
                // container is removed.
                current.Remove();
                return true;
            }

            current = parent;
        }

        return false;
    }
    

    /// <summary>
    /// Represents information about a picture in an XLSX document.
    /// </summary>
    private sealed record PictureInfo(DrawingsPart DrawingsPart, Picture Picture, ImagePart? Part, string DisplayName);
}
