/*
 * Declares an immutable record holding a sequence's text and two flags, Fresh and Error; Error is
 * false unless a caller sets it.
 */
#pragma warning disable CS8618
using System.Collections.Concurrent;
using System.IO.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace Lornetec.Docx.Layout.Parsing;

internal sealed record SequenceValue(
    string Text,
    bool Fresh,
    bool Error = false);
