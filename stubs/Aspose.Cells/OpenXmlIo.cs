// Stand-in for Aspose.Cells (package not served): reads and writes the cell model as SpreadsheetML
// with the DocumentFormat.OpenXml SDK (values, formulas with cached results, styles, rich text,
// merged cells, sizes, sheet visibility, tab colours and notes).
using System.Drawing;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Aspose.Cells
{
    internal static class OpenXmlIo
    {
        public static void Read(Workbook workbook, Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            using var document = SpreadsheetDocument.Open(copy, false);
            var wbPart = document.WorkbookPart ?? throw new CellsException(ExceptionType.FileCorrupted, "The workbook part is missing.");
            var styles = ReadStyles(wbPart.WorkbookStylesPart?.Stylesheet);
            var shared = wbPart.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().ToList() ?? new();

            workbook.Settings.Date1904 = wbPart.Workbook.WorkbookProperties?.Date1904?.Value == true;
            var calc = wbPart.Workbook.CalculationProperties;
            workbook.Settings.FormulaSettings.CalculateOnOpen = calc?.FullCalculationOnLoad?.Value == true;

            foreach (var sheetEntry in wbPart.Workbook.Sheets?.Elements<X.Sheet>() ?? [])
            {
                // Parts other than worksheets, chart sheets among them, are skipped here. Such
                // sheets vanish from the loaded workbook and from any later save, whereas
                // Aspose.Cells loads a chart sheet as a worksheet of chart type.
                if (wbPart.GetPartById(sheetEntry.Id!) is not WorksheetPart wsPart) continue;
                var sheet = workbook.Worksheets.AddLoaded(sheetEntry.Name!, (int)(sheetEntry.SheetId?.Value ?? 0));
                // Hidden and very hidden sheets both become IsVisible false here, and the writer
                // saves either one as plain hidden. Aspose.Cells keeps very hidden as a visibility
                // of its own.
                sheet.IsVisible = sheetEntry.State is null || sheetEntry.State.Value == X.SheetStateValues.Visible;
                ReadSheet(sheet, wsPart, styles, shared);
            }

            var active = wbPart.Workbook.BookViews?.Elements<X.WorkbookView>().FirstOrDefault()?.ActiveTab?.Value;
            workbook.Worksheets.ActiveSheetIndex = (int)(active ?? 0);
        }

        private static void ReadSheet(Worksheet sheet, WorksheetPart wsPart, List<Style> styles, List<X.SharedStringItem> shared)
        {
            var ws = wsPart.Worksheet;
            var tab = ws.SheetProperties?.TabColor?.Rgb?.Value;
            if (tab is not null) sheet.TabColor = ParseColor(tab);

            var format = ws.SheetFormatProperties;
            if (format?.DefaultRowHeight?.Value is double drh) sheet.Cells.StandardHeight = drh;
            if (format?.DefaultColumnWidth?.Value is double dcw) sheet.Cells.StandardWidth = dcw;

            foreach (var col in ws.Elements<X.Columns>().SelectMany(c => c.Elements<X.Column>()))
            {
                if (col.Hidden?.Value == true)
                {
                    for (var i = (int)col.Min!.Value; i <= (int)col.Max!.Value && i <= 16384; i++) sheet.Cells.HiddenColumns.Add(i - 1);
                }

                if (col.Width?.Value is not double width || col.CustomWidth?.Value != true && col.Width is null) continue;
                for (var i = (int)col.Min!.Value; i <= (int)col.Max!.Value && i <= 16384; i++)
                {
                    sheet.Cells.ColumnWidths[i - 1] = width;
                }
            }

            foreach (var row in ws.Descendants<X.Row>())
            {
                var rowIndex = (int)(row.RowIndex?.Value ?? 1) - 1;
                if (row.CustomHeight?.Value == true && row.Height?.Value is double h) sheet.Cells.RowHeights[rowIndex] = h;
                if (row.Hidden?.Value == true) sheet.Cells.HiddenRows.Add(rowIndex);
                var nextColumn = 0;
                foreach (var c in row.Elements<X.Cell>())
                {
                    int r = rowIndex, col = nextColumn;
                    if (c.CellReference?.Value is string reference) CellsHelper.CellNameToIndex(reference, out r, out col);
                    nextColumn = col + 1;
                    var cell = sheet.Cells[r, col];
                    sheet.Cells.Materialize(cell);
                    var styleIndex = (int)(c.StyleIndex?.Value ?? 0);
                    if (styleIndex > 0 && styleIndex < styles.Count) cell._style = styles[styleIndex].Clone();
                    ReadValue(cell, c, shared);
                    if (cell.IsBlank) sheet.Cells.Store.Remove((r, col));
                }
            }

            foreach (var merge in ws.Descendants<X.MergeCell>())
            {
                var parts = merge.Reference!.Value!.Split(':');
                CellsHelper.CellNameToIndex(parts[0], out var r1, out var c1);
                CellsHelper.CellNameToIndex(parts.Length > 1 ? parts[1] : parts[0], out var r2, out var c2);
                sheet.Cells.MergedAreas.Add(CellArea.CreateCellArea(r1, c1, r2, c2));
            }

            foreach (var comment in wsPart.WorksheetCommentsPart?.Comments?.Descendants<X.Comment>() ?? [])
            {
                CellsHelper.CellNameToIndex(comment.Reference!.Value!, out var r, out var col);
                var index = sheet.Comments.Add(r, col);
                // Only the note's plain text is kept here; its author and text formatting are
                // dropped. The writer then saves every note under one author with an empty name,
                // whereas Aspose.Cells keeps each comment's author.
                sheet.Comments[index].Note = comment.CommentText?.InnerText ?? string.Empty;
            }
        }

        private static void ReadValue(Cell cell, X.Cell c, List<X.SharedStringItem> shared)
        {
            var formula = c.CellFormula?.Text;
            // In a file, only the first cell of a shared formula holds the formula text. The other
            // cells of the group load here with just their cached value, whereas Aspose.Cells
            // gives each of them its own formula.
            if (!string.IsNullOrEmpty(formula)) cell._formula = formula;
            var raw = c.CellValue?.Text;
            var type = c.DataType?.Value;

            if (type == X.CellValues.SharedString && raw is not null)
            {
                var item = shared[int.Parse(raw, CultureInfo.InvariantCulture)];
                ReadText(cell, item);
            }
            else if (type == X.CellValues.InlineString)
            {
                if (c.InlineString is not null) ReadText(cell, c.InlineString);
            }
            else if (raw is null)
            {
            }
            else if (type == X.CellValues.String)
            {
                cell._value = raw;
            }
            else if (type == X.CellValues.Boolean)
            {
                cell._value = raw == "1" || raw.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            else if (type == X.CellValues.Error)
            {
                cell._value = new ErrorValue(raw);
            }
            else if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                var isDate = type == X.CellValues.Date || NumberFormats.IsDateFormat(cell.GetStyle().FormatCode);
                cell._value = isDate ? DateTime.FromOADate(number) : number;
            }
            else
            {
                cell._value = raw;
            }
        }

        private static void ReadText(Cell cell, OpenXmlElement item)
        {
            var runs = item.Elements<X.Run>().ToList();
            if (runs.Count == 0)
            {
                cell._value = item.GetFirstChild<X.Text>()?.Text ?? string.Empty;
                return;
            }

            var text = string.Concat(runs.Select(r => r.Text?.Text ?? string.Empty));
            cell._value = text;
            cell._characters = new List<FontSetting>();
            var offset = 0;
            foreach (var run in runs)
            {
                var length = run.Text?.Text?.Length ?? 0;
                var font = cell.GetStyle().Font;
                if (run.RunProperties is { } rp) ApplyRunFont(font, rp);
                cell._characters.Add(new FontSetting(offset, length, font));
                offset += length;
            }
        }

        private static void ApplyRunFont(Font font, OpenXmlElement properties)
        {
            foreach (var element in properties.Elements())
            {
                switch (element)
                {
                    case X.RunFont f: font.Name = f.Val!; break;
                    case X.FontName f: font.Name = f.Val!; break;
                    case X.FontSize s: font.Size = s.Val!.Value; break;
                    case X.Bold b: font.IsBold = b.Val?.Value != false; break;
                    case X.Italic i: font.IsItalic = i.Val?.Value != false; break;
                    case X.Strike s: font.StrikeType = s.Val?.Value != false ? TextStrikeType.Single : TextStrikeType.None; break;
                    case X.Underline u:
                        font.Underline = u.Val?.Value == X.UnderlineValues.Double ? FontUnderlineType.Double
                            : u.Val?.Value == X.UnderlineValues.None ? FontUnderlineType.None : FontUnderlineType.Single;
                        break;
                    case X.Color c when c.Rgb?.Value is string rgb: font.Color = ParseColor(rgb); break;
                }
            }
        }

        private static List<Style> ReadStyles(X.Stylesheet? stylesheet)
        {
            var result = new List<Style>();
            if (stylesheet is null) return result;
            var fonts = stylesheet.Fonts?.Elements<X.Font>().ToList() ?? new();
            var fills = stylesheet.Fills?.Elements<X.Fill>().ToList() ?? new();
            var borders = stylesheet.Borders?.Elements<X.Border>().ToList() ?? new();
            var formats = stylesheet.NumberingFormats?.Elements<X.NumberingFormat>()
                .ToDictionary(n => (int)n.NumberFormatId!.Value, n => n.FormatCode!.Value!) ?? new();

            foreach (var xf in stylesheet.CellFormats?.Elements<X.CellFormat>() ?? [])
            {
                var style = new Style();
                var fontId = (int)(xf.FontId?.Value ?? 0);
                if (fontId < fonts.Count) ApplyRunFont(style.Font, fonts[fontId]);
                var fillId = (int)(xf.FillId?.Value ?? 0);
                // Only solid pattern fills are read here. Other patterns and gradient fills leave
                // the style with no fill, unlike Aspose.Cells, which keeps them.
                if (fillId < fills.Count && fills[fillId].PatternFill is { } pf && pf.PatternType?.Value == X.PatternValues.Solid)
                {
                    style.Pattern = BackgroundType.Solid;
                    if (pf.ForegroundColor?.Rgb?.Value is string fg) style.ForegroundColor = ParseColor(fg);
                }

                var borderId = (int)(xf.BorderId?.Value ?? 0);
                if (borderId < borders.Count)
                {
                    ReadBorder(style, BorderType.LeftBorder, borders[borderId].LeftBorder);
                    ReadBorder(style, BorderType.RightBorder, borders[borderId].RightBorder);
                    ReadBorder(style, BorderType.TopBorder, borders[borderId].TopBorder);
                    ReadBorder(style, BorderType.BottomBorder, borders[borderId].BottomBorder);
                }

                var numFmt = (int)(xf.NumberFormatId?.Value ?? 0);
                if (formats.TryGetValue(numFmt, out var code)) style.Custom = code;
                else style.Number = numFmt;

                // Only horizontal alignment and wrapping are read here. Vertical alignment, indent
                // and text rotation are dropped, unlike Aspose.Cells, which loads them into the
                // style.
                var h = xf.Alignment?.Horizontal?.Value;
                style.HorizontalAlignment = h == X.HorizontalAlignmentValues.Left ? TextAlignmentType.Left
                    : h == X.HorizontalAlignmentValues.Center ? TextAlignmentType.Center
                    : h == X.HorizontalAlignmentValues.Right ? TextAlignmentType.Right
                    : h == X.HorizontalAlignmentValues.Justify ? TextAlignmentType.Justify
                    : TextAlignmentType.General;
                style.IsTextWrapped = xf.Alignment?.WrapText?.Value == true;
                result.Add(style);
            }

            return result;
        }

        private static void ReadBorder(Style style, BorderType type, X.BorderPropertiesType? border)
        {
            if (border?.Style?.Value is not { } value || value == X.BorderStyleValues.None) return;
            // Border styles with no branch here, such as hair and the dash-dot kinds, load as
            // thin. This holds even though the writer can save hair, whereas Aspose.Cells keeps
            // each border style as it is.
            var line = value == X.BorderStyleValues.Thick ? CellBorderType.Thick
                : value == X.BorderStyleValues.Medium ? CellBorderType.Medium
                : value == X.BorderStyleValues.Double ? CellBorderType.Double
                : value == X.BorderStyleValues.Dashed ? CellBorderType.Dashed
                : value == X.BorderStyleValues.Dotted ? CellBorderType.Dotted
                : CellBorderType.Thin;
            var color = border.Color?.Rgb?.Value is string rgb ? ParseColor(rgb) : Color.Black;
            style.SetBorder(type, line, color);
        }

        internal static Color ParseColor(string argb)
        {
            var value = uint.Parse(argb.Length == 6 ? "FF" + argb : argb, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var color = Color.FromArgb(unchecked((int)value));
            return color.ToArgb() == Color.Black.ToArgb() ? Color.Black : color.ToArgb() == Color.White.ToArgb() ? Color.White : color;
        }

        private static string Hex(Color color) => color.ToArgb().ToString("X8", CultureInfo.InvariantCulture);

        public static void Write(Workbook workbook, Stream output)
        {
            using var buffer = new MemoryStream();
            using (var document = SpreadsheetDocument.Create(buffer, SpreadsheetDocumentType.Workbook))
            {
                var wbPart = document.AddWorkbookPart();
                var styles = new StyleTable();
                var sheets = new X.Sheets();
                var wb = new X.Workbook();
                if (workbook.Settings.Date1904) wb.AppendChild(new X.WorkbookProperties { Date1904 = true });
                wb.AppendChild(new X.BookViews(new X.WorkbookView { ActiveTab = (uint)Math.Max(0, workbook.Worksheets.ActiveSheetIndex) }));
                wb.AppendChild(sheets);
                if (workbook.Settings.FormulaSettings.CalculateOnOpen) wb.AppendChild(new X.CalculationProperties { FullCalculationOnLoad = true });
                wbPart.Workbook = wb;

                var id = 1u;
                foreach (var sheet in workbook.Worksheets)
                {
                    var wsPart = wbPart.AddNewPart<WorksheetPart>();
                    WriteSheet(sheet, wsPart, styles);
                    sheets.AppendChild(new X.Sheet
                    {
                        Name = sheet.Name,
                        SheetId = sheet.TabId > 0 ? (uint)sheet.TabId : id,
                        Id = wbPart.GetIdOfPart(wsPart),
                        State = sheet.IsVisible ? null : X.SheetStateValues.Hidden
                    });
                    id++;
                }

                var stylesPart = wbPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = styles.Build();
                wb.Save();
            }

            buffer.Position = 0;
            buffer.CopyTo(output);
        }

        private static void WriteSheet(Worksheet sheet, WorksheetPart wsPart, StyleTable styles)
        {
            var ws = new X.Worksheet();
            if (!sheet.TabColor.IsEmpty) ws.AppendChild(new X.SheetProperties(new X.TabColor { Rgb = Hex(sheet.TabColor) }));
            ws.AppendChild(new X.SheetViews(new X.SheetView(
                new X.Selection { ActiveCell = sheet.ActiveCell, SequenceOfReferences = new ListValue<StringValue> { InnerText = sheet.ActiveCell } })
            {
                WorkbookViewId = 0,
                TopLeftCell = CellsHelper.CellIndexToName(sheet.FirstVisibleRow, sheet.FirstVisibleColumn)
            }));
            // Only the default row height is written here. The standard column width read on load
            // is not saved by this stub, whereas Aspose.Cells saves it with the sheet.
            ws.AppendChild(new X.SheetFormatProperties { DefaultRowHeight = sheet.Cells.StandardHeight });

            if (sheet.Cells.ColumnWidths.Count > 0 || sheet.Cells.HiddenColumns.Count > 0)
            {
                var cols = new X.Columns();
                foreach (var c in sheet.Cells.ColumnWidths.Keys.Union(sheet.Cells.HiddenColumns).OrderBy(c => c))
                {
                    var column = new X.Column { Min = (uint)c + 1, Max = (uint)c + 1, Width = sheet.Cells.GetColumnWidth(c) };
                    if (sheet.Cells.ColumnWidths.ContainsKey(c)) column.CustomWidth = true;
                    if (sheet.Cells.HiddenColumns.Contains(c)) column.Hidden = true;
                    cols.AppendChild(column);
                }

                ws.AppendChild(cols);
            }

            var data = new X.SheetData();
            var rows = sheet.Cells.Store.Values.Select(c => c.Row).Concat(sheet.Cells.RowHeights.Keys).Concat(sheet.Cells.HiddenRows).Distinct().OrderBy(r => r);
            var byRow = sheet.Cells.Store.Values.GroupBy(c => c.Row).ToDictionary(g => g.Key, g => g.OrderBy(c => c.Column).ToList());
            foreach (var r in rows)
            {
                var row = new X.Row { RowIndex = (uint)r + 1 };
                if (sheet.Cells.RowHeights.TryGetValue(r, out var height))
                {
                    row.Height = height;
                    row.CustomHeight = true;
                }

                if (sheet.Cells.HiddenRows.Contains(r)) row.Hidden = true;

                foreach (var cell in byRow.GetValueOrDefault(r) ?? new())
                {
                    row.AppendChild(WriteCell(cell, styles));
                }

                data.AppendChild(row);
            }

            ws.AppendChild(data);

            if (sheet.Cells.MergedAreas.Count > 0)
            {
                var merges = new X.MergeCells();
                foreach (var a in sheet.Cells.MergedAreas)
                {
                    merges.AppendChild(new X.MergeCell
                    {
                        Reference = CellsHelper.CellIndexToName(a.StartRow, a.StartColumn) + ":" + CellsHelper.CellIndexToName(a.EndRow, a.EndColumn)
                    });
                }

                ws.AppendChild(merges);
            }

            wsPart.Worksheet = ws;

            if (sheet.Comments.Count > 0)
            {
                var commentsPart = wsPart.AddNewPart<WorksheetCommentsPart>();
                var list = new X.CommentList();
                foreach (var comment in sheet.Comments)
                {
                    list.AppendChild(new X.Comment(new X.CommentText(new X.Text(comment.Note ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }))
                    {
                        Reference = CellsHelper.CellIndexToName(comment.Row, comment.Column),
                        AuthorId = 0
                    });
                }

                commentsPart.Comments = new X.Comments(new X.Authors(new X.Author("")), list);
            }

            ws.Save();
        }

        private static X.Cell WriteCell(Cell cell, StyleTable styles)
        {
            var style = cell.GetStyle();
            var c = new X.Cell
            {
                CellReference = cell.Name,
                StyleIndex = cell._style is null && cell._value is not DateTime ? null : styles.Index(style, cell._value is DateTime)
            };
            if (cell._formula is not null) c.CellFormula = new X.CellFormula(cell._formula);

            switch (cell._value)
            {
                case null:
                    break;
                case string s when cell._formula is not null:
                    c.DataType = X.CellValues.String;
                    c.CellValue = new X.CellValue(s);
                    break;
                case string s when cell.IsRichText():
                    c.DataType = X.CellValues.InlineString;
                    var inline = new X.InlineString();
                    foreach (var (text, font) in cell.Runs())
                    {
                        inline.AppendChild(new X.Run(RunProperties(font), new X.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                    }

                    c.InlineString = inline;
                    break;
                case string s:
                    c.DataType = X.CellValues.InlineString;
                    c.InlineString = new X.InlineString(new X.Text(s) { Space = SpaceProcessingModeValues.Preserve });
                    break;
                case bool b:
                    c.DataType = X.CellValues.Boolean;
                    c.CellValue = new X.CellValue(b ? "1" : "0");
                    break;
                case ErrorValue e:
                    c.DataType = X.CellValues.Error;
                    c.CellValue = new X.CellValue(e.Text);
                    break;
                case DateTime d:
                    c.CellValue = new X.CellValue(d.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    break;
                case IConvertible n:
                    c.CellValue = new X.CellValue(n.ToDouble(CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                    break;
            }

            return c;
        }

        private static X.RunProperties RunProperties(Font font)
        {
            var rp = new X.RunProperties();
            if (font.IsBold) rp.AppendChild(new X.Bold());
            if (font.IsItalic) rp.AppendChild(new X.Italic());
            if (font.StrikeType != TextStrikeType.None) rp.AppendChild(new X.Strike());
            if (font.Underline != FontUnderlineType.None)
                rp.AppendChild(new X.Underline { Val = font.Underline == FontUnderlineType.Double ? X.UnderlineValues.Double : X.UnderlineValues.Single });
            rp.AppendChild(new X.FontSize { Val = font.Size });
            if (!font.Color.IsEmpty) rp.AppendChild(new X.Color { Rgb = Hex(font.Color) });
            rp.AppendChild(new X.RunFont { Val = font.Name });
            return rp;
        }

        /// <summary>Collects distinct fonts, fills, borders and formats into one stylesheet.</summary>
        private sealed class StyleTable
        {
            private readonly List<string> _fontKeys = new();
            private readonly List<X.Font> _fonts = new();
            private readonly List<string> _fillKeys = new();
            private readonly List<X.Fill> _fills = new();
            private readonly List<string> _borderKeys = new();
            private readonly List<X.Border> _borders = new();
            private readonly Dictionary<string, uint> _numFmts = new();
            private readonly List<string> _xfKeys = new();
            private readonly List<X.CellFormat> _xfs = new();

            public StyleTable()
            {
                Index(new Style(), false);
                // Fill 1 must be gray125 by the format's rules.
                _fillKeys.Add("gray125");
                _fills.Add(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 }));
            }

            private static uint Add<T>(List<string> keys, List<T> items, string key, Func<T> create)
            {
                var index = keys.IndexOf(key);
                if (index >= 0) return (uint)index;
                keys.Add(key);
                items.Add(create());
                return (uint)(keys.Count - 1);
            }

            public uint Index(Style style, bool isDate)
            {
                var font = style.Font;
                var fontId = Add(_fontKeys, _fonts, font.Key(), () =>
                {
                    var f = new X.Font();
                    if (font.IsBold) f.AppendChild(new X.Bold());
                    if (font.IsItalic) f.AppendChild(new X.Italic());
                    if (font.StrikeType != TextStrikeType.None) f.AppendChild(new X.Strike());
                    if (font.Underline != FontUnderlineType.None)
                        f.AppendChild(new X.Underline { Val = font.Underline == FontUnderlineType.Double ? X.UnderlineValues.Double : X.UnderlineValues.Single });
                    f.AppendChild(new X.FontSize { Val = font.Size });
                    if (!font.Color.IsEmpty) f.AppendChild(new X.Color { Rgb = Hex(font.Color) });
                    f.AppendChild(new X.FontName { Val = font.Name });
                    return f;
                });

                // Any pattern other than None that has a foreground colour is saved as a plain
                // solid fill here. Aspose.Cells writes the pattern type itself.
                var solid = style.Pattern != BackgroundType.None && !style.ForegroundColor.IsEmpty;
                var fillKey = solid ? "solid" + Hex(style.ForegroundColor) : "none";
                var fillId = Add(_fillKeys, _fills, fillKey, () => solid
                    ? new X.Fill(new X.PatternFill(new X.ForegroundColor { Rgb = Hex(style.ForegroundColor) }, new X.BackgroundColor { Indexed = 64 }) { PatternType = X.PatternValues.Solid })
                    : new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }));

                var borderKey = string.Join(";", style.Borders.OrderBy(b => b.Key).Select(b => $"{b.Key}{b.Value.LineStyle}{Hex(b.Value.Color)}"));
                var borderId = Add(_borderKeys, _borders, borderKey, () => new X.Border(
                    Edge<X.LeftBorder>(style, BorderType.LeftBorder), Edge<X.RightBorder>(style, BorderType.RightBorder),
                    Edge<X.TopBorder>(style, BorderType.TopBorder), Edge<X.BottomBorder>(style, BorderType.BottomBorder),
                    new X.DiagonalBorder()));

                uint numFmtId = (uint)style.Number;
                var code = style.Custom;
                if (code is null && isDate && style.Number == 0) numFmtId = 14;
                if (code is not null && !_numFmts.TryGetValue(code, out numFmtId))
                {
                    numFmtId = (uint)(164 + _numFmts.Count);
                    _numFmts[code] = numFmtId;
                }

                var align = style.HorizontalAlignment;
                var key = $"{fontId}|{fillId}|{borderId}|{numFmtId}|{align}|{style.IsTextWrapped}";
                return Add(_xfKeys, _xfs, key, () =>
                {
                    var xf = new X.CellFormat { FontId = fontId, FillId = fillId, BorderId = borderId, NumberFormatId = numFmtId, FormatId = 0 };
                    var h = align switch
                    {
                        TextAlignmentType.Left => X.HorizontalAlignmentValues.Left,
                        TextAlignmentType.Center => X.HorizontalAlignmentValues.Center,
                        TextAlignmentType.Right => X.HorizontalAlignmentValues.Right,
                        TextAlignmentType.Justify => X.HorizontalAlignmentValues.Justify,
                        _ => (X.HorizontalAlignmentValues?)null
                    };
                    if (h is not null || style.IsTextWrapped)
                    {
                        xf.Alignment = new X.Alignment { Horizontal = h, WrapText = style.IsTextWrapped ? true : null };
                        xf.ApplyAlignment = true;
                    }

                    return xf;
                });
            }

            private static T Edge<T>(Style style, BorderType type) where T : X.BorderPropertiesType, new()
            {
                var edge = new T();
                if (style.Borders.TryGetValue(type, out var border) && border.LineStyle != CellBorderType.None)
                {
                    edge.Style = border.LineStyle switch
                    {
                        CellBorderType.Thick => X.BorderStyleValues.Thick,
                        CellBorderType.Medium => X.BorderStyleValues.Medium,
                        CellBorderType.Double => X.BorderStyleValues.Double,
                        CellBorderType.Dashed => X.BorderStyleValues.Dashed,
                        CellBorderType.Dotted => X.BorderStyleValues.Dotted,
                        CellBorderType.Hair => X.BorderStyleValues.Hair,
                        _ => X.BorderStyleValues.Thin
                    };
                    edge.Color = new X.Color { Rgb = Hex(border.Color) };
                }

                return edge;
            }

            public X.Stylesheet Build()
            {
                var sheet = new X.Stylesheet();
                if (_numFmts.Count > 0)
                {
                    sheet.AppendChild(new X.NumberingFormats(_numFmts.Select(n => new X.NumberingFormat { NumberFormatId = n.Value, FormatCode = n.Key })));
                }

                sheet.AppendChild(new X.Fonts(_fonts.Select(f => (X.Font)f.CloneNode(true))));
                sheet.AppendChild(new X.Fills(_fills.Select(f => (X.Fill)f.CloneNode(true))));
                sheet.AppendChild(new X.Borders(_borders.Select(b => (X.Border)b.CloneNode(true))));
                sheet.AppendChild(new X.CellStyleFormats(new X.CellFormat { FontId = 0, FillId = 0, BorderId = 0, NumberFormatId = 0 }));
                sheet.AppendChild(new X.CellFormats(_xfs.Select(x => (X.CellFormat)x.CloneNode(true))));
                return sheet;
            }
        }
    }
}
