/*
 * Holds two dictionaries and two arrays built elsewhere, stored once by the constructor and
 * returned by the getters. No values are computed or checked here, so any agreement between the
 * four collections is left to the code that creates the table.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Lornetec.Config;
using Lornetec.PDF.Common;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.TablesApi;
using Lornetec.Utilities;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.PDF.Compare.StylesDiff;

internal sealed class FontStyleTable
{
    /// <summary>
    /// readonly only stops the field from being reassigned; the dictionary's contents can still
    /// change through any reference to it.
    /// </summary>
    private readonly Dictionary<FontDataLite, StyleRange> styleRanges;

    private readonly FontDataLite[] fonts;

    private readonly Dictionary<FontDataLite, int> fontIndices;

    private readonly string[] labels;

    /// <summary>
    /// Returns the stored reference itself, so a caller's changes to it also show in this table.
    /// </summary>
    public Dictionary<FontDataLite, StyleRange> GetStyleRanges()
    {
        return styleRanges;
    }

    public FontDataLite[] GetFonts()
    {
        return fonts;
    }

    public Dictionary<FontDataLite, int> GetFontIndices()
    {
        return fontIndices;
    }

    public string[] GetLabels()
    {
        return labels;
    }

    /// <summary>
    /// Stores the arguments as given, with no copying or null checks, so a null argument makes its
    /// getter return null.
    /// </summary>
    public FontStyleTable(Dictionary<FontDataLite, StyleRange> styleRanges, FontDataLite[] fonts, Dictionary<FontDataLite, int> fontIndices, string[] labels)
    {
        this.styleRanges = styleRanges;
        this.fonts = fonts;
        this.fontIndices = fontIndices;
        this.labels = labels;
    }
}
