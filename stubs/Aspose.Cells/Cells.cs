// Stand-in for Aspose.Cells (package not served): the in-memory cell grid, cells, styles and rich text
// the callers read and write. OpenXmlIo.cs reads it from and writes it to SpreadsheetML.
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Cells
{
    public class Font
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public Color Color { get; set; } = Color.Black;
        public FontUnderlineType Underline { get; set; }
        public TextStrikeType StrikeType { get; set; }

        public bool IsStrikeout
        {
            get => StrikeType != TextStrikeType.None;
            set => StrikeType = value ? TextStrikeType.Single : TextStrikeType.None;
        }

        internal Font Clone() => (Font)MemberwiseClone();

        internal string Key() =>
            $"{Name}|{Size.ToString(CultureInfo.InvariantCulture)}|{IsBold}|{IsItalic}|{Color.ToArgb()}|{Color.IsEmpty}|{Underline}|{StrikeType}";
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
        public Color Color { get; set; } = Color.Black;
        internal Border Clone() => (Border)MemberwiseClone();
    }

    public class Style
    {
        internal Dictionary<BorderType, Border> Borders = new();

        public Font Font { get; private set; } = new Font();
        public Color ForegroundColor { get; set; } = Color.Empty;
        public Color BackgroundColor { get; set; } = Color.Empty;
        public BackgroundType Pattern { get; set; } = BackgroundType.None;
        /// <summary>Built-in number format id (0 is General).</summary>
        public int Number { get; set; }
        public string Custom { get; set; }
        public TextAlignmentType HorizontalAlignment { get; set; } = TextAlignmentType.General;
        public TextAlignmentType VerticalAlignment { get; set; } = TextAlignmentType.Bottom;
        public bool IsTextWrapped { get; set; }

        public void SetBorder(BorderType borderEdge, CellBorderType borderStyle, Color borderColor)
        {
            Borders[borderEdge] = new Border { LineStyle = borderStyle, Color = borderColor };
        }

        internal Style Clone()
        {
            var copy = (Style)MemberwiseClone();
            copy.Font = Font.Clone();
            copy.Borders = Borders.ToDictionary(b => b.Key, b => b.Value.Clone());
            return copy;
        }

        internal string FormatCode => Custom ?? NumberFormats.BuiltIn(Number);

        internal void Apply(Style source, StyleFlag flag)
        {
            if (flag.All)
            {
                var all = source.Clone();
                Font = all.Font;
                Borders = all.Borders;
                ForegroundColor = all.ForegroundColor;
                BackgroundColor = all.BackgroundColor;
                Pattern = all.Pattern;
                Number = all.Number;
                Custom = all.Custom;
                HorizontalAlignment = all.HorizontalAlignment;
                VerticalAlignment = all.VerticalAlignment;
                IsTextWrapped = all.IsTextWrapped;
                return;
            }

            if (flag.CellShading)
            {
                ForegroundColor = source.ForegroundColor;
                BackgroundColor = source.BackgroundColor;
                Pattern = source.Pattern;
            }

            if (flag.FontColor) Font.Color = source.Font.Color;
            if (flag.FontUnderline) Font.Underline = source.Font.Underline;
            if (flag.FontStrike) Font.StrikeType = source.Font.StrikeType;
            if (flag.FontBold) Font.IsBold = source.Font.IsBold;
            if (flag.FontSize) Font.Size = source.Font.Size;
            if (flag.FontName) Font.Name = source.Font.Name;
            if (flag.NumberFormat) { Number = source.Number; Custom = source.Custom; }
            if (flag.HorizontalAlignment) HorizontalAlignment = source.HorizontalAlignment;
            CopyBorder(source, flag.TopBorder, BorderType.TopBorder);
            CopyBorder(source, flag.BottomBorder, BorderType.BottomBorder);
            CopyBorder(source, flag.LeftBorder, BorderType.LeftBorder);
            CopyBorder(source, flag.RightBorder, BorderType.RightBorder);
        }

        private void CopyBorder(Style source, bool flagged, BorderType type)
        {
            if (!flagged) return;
            if (source.Borders.TryGetValue(type, out var border)) Borders[type] = border.Clone();
            else Borders.Remove(type);
        }
    }

    public class StyleFlag
    {
        public bool All { get; set; }
        public bool CellShading { get; set; }
        public bool FontColor { get; set; }
        public bool FontUnderline { get; set; }
        public bool FontStrike { get; set; }
        public bool FontBold { get; set; }
        public bool FontSize { get; set; }
        public bool FontName { get; set; }
        public bool NumberFormat { get; set; }
        public bool HorizontalAlignment { get; set; }
        public bool TopBorder { get; set; }
        public bool BottomBorder { get; set; }
        public bool LeftBorder { get; set; }
        public bool RightBorder { get; set; }
    }

    /// <summary>A run of characters in a cell's text with its own font.</summary>
    public class FontSetting
    {
        internal FontSetting(int startIndex, int length, Font font)
        {
            StartIndex = startIndex;
            Length = length;
            Font = font;
        }

        public int StartIndex { get; }
        public int Length { get; }
        public Font Font { get; }
        internal FontSetting Clone() => new(StartIndex, Length, Font.Clone());
    }

    public class CellsFactory
    {
        public Style CreateStyle() => new Style();
    }

    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public static CellArea CreateCellArea(int startRow, int startColumn, int endRow, int endColumn) =>
            new() { StartRow = startRow, StartColumn = startColumn, EndRow = endRow, EndColumn = endColumn };

        internal bool Contains(int row, int column) =>
            row >= StartRow && row <= EndRow && column >= StartColumn && column <= EndColumn;
    }

    public static class CellsHelper
    {
        /// <summary>"B3" gives row 2, column 1 (both zero based).</summary>
        public static void CellNameToIndex(string cellName, out int row, out int column)
        {
            var match = Regex.Match(cellName.Trim().Replace("$", ""), "^([A-Za-z]+)([0-9]+)$");
            if (!match.Success)
            {
                throw new CellsException(ExceptionType.InvalidData, $"Invalid cell name: {cellName}");
            }

            column = ColumnNameToIndex(match.Groups[1].Value);
            row = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) - 1;
        }

        public static string CellIndexToName(int row, int column) =>
            ColumnIndexToName(column) + (row + 1).ToString(CultureInfo.InvariantCulture);

        public static int ColumnNameToIndex(string columnName)
        {
            var index = 0;
            foreach (var c in columnName.ToUpperInvariant())
            {
                index = index * 26 + (c - 'A' + 1);
            }

            return index - 1;
        }

        public static string ColumnIndexToName(int column)
        {
            var name = new StringBuilder();
            column++;
            while (column > 0)
            {
                var rem = (column - 1) % 26;
                name.Insert(0, (char)('A' + rem));
                column = (column - 1) / 26;
            }

            return name.ToString();
        }
    }

    public class Cell
    {
        internal object? _value;
        internal string? _formula;
        internal Style? _style;
        internal List<FontSetting>? _characters;

        internal Cell(Cells cells, int row, int column)
        {
            Owner = cells;
            Row = row;
            Column = column;
        }

        internal Cells Owner { get; }
        public int Row { get; internal set; }
        public int Column { get; internal set; }
        public string Name => CellsHelper.CellIndexToName(Row, Column);
        public Worksheet Worksheet => Owner.Worksheet;

        internal bool IsBlank => _value is null && _formula is null && _style is null;

        public object Value
        {
            get => _value;
            set
            {
                Owner.Materialize(this);
                _value = value is ErrorValue or string or double or int or bool or DateTime or null
                    ? value
                    : value is IConvertible convertible && value is not char
                        ? convertible.ToDouble(CultureInfo.InvariantCulture)
                        : value.ToString();
                _characters = null;
            }
        }

        public CellValueType Type => _value switch
        {
            null => CellValueType.IsNull,
            string => CellValueType.IsString,
            bool => CellValueType.IsBool,
            DateTime => CellValueType.IsDateTime,
            ErrorValue => CellValueType.IsError,
            _ => CellValueType.IsNumeric
        };

        public bool IsErrorValue => _value is ErrorValue;
        public bool IsNumericValue => _value is double or int;
        public bool IsFormula => _formula is not null;

        public string StringValue => _value switch
        {
            null => string.Empty,
            string s => s,
            bool b => b ? "TRUE" : "FALSE",
            ErrorValue e => e.Text,
            DateTime d => NumberFormats.Format(d.ToOADate(), GetStyle().FormatCode, true),
            IConvertible c => NumberFormats.Format(c.ToDouble(CultureInfo.InvariantCulture), GetStyle().FormatCode, false),
            _ => _value.ToString()
        };

        public string DisplayStringValue => StringValue;

        /// <summary>The formula with its leading '=', or null when the cell has none.</summary>
        public string Formula
        {
            get => _formula is null ? null : "=" + _formula;
            set
            {
                Owner.Materialize(this);
                _formula = string.IsNullOrEmpty(value) ? null : value.TrimStart('=');
            }
        }

        public string R1C1Formula => _formula is null ? null : "=" + FormulaText.ToR1C1(_formula, Row, Column);

        public void PutValue(string? stringValue) => Value = stringValue;
        public void PutValue(double doubleValue) => Value = doubleValue;
        public void PutValue(int intValue) => Value = intValue;
        public void PutValue(bool boolValue) => Value = boolValue;
        public void PutValue(DateTime dateTime) => Value = dateTime;
        public void PutValue(object value) => Value = value;

        public Style GetStyle() => (_style ?? Owner.DefaultStyleFor(Row, Column)).Clone();

        public void SetStyle(Style style)
        {
            Owner.Materialize(this);
            _style = style.Clone();
        }

        public void SetStyle(Style style, StyleFlag flag)
        {
            Owner.Materialize(this);
            var current = GetStyle();
            current.Apply(style, flag);
            _style = current;
        }

        public bool IsRichText() => _characters is { Count: > 0 } && _value is string;

        public FontSetting[] GetCharacters() => IsRichText() ? _characters!.Select(c => c.Clone()).ToArray() : null;

        public void SetCharacters(FontSetting[] characters)
        {
            Owner.Materialize(this);
            _characters = characters?.Select(c => c.Clone()).ToList();
        }

        /// <summary>
        /// The returned setting starts from the cell's own font; changes to its font apply to the
        /// given characters when the cell is saved.
        /// </summary>
        public FontSetting Characters(int startIndex, int length)
        {
            Owner.Materialize(this);
            var setting = new FontSetting(startIndex, length, GetStyle().Font.Clone());
            (_characters ??= new List<FontSetting>()).Add(setting);
            return setting;
        }

        public void Copy(Cell cell)
        {
            if (cell is null) return;
            Owner.Materialize(this);
            _value = cell._value;
            _style = cell._style?.Clone();
            _characters = cell._characters?.Select(c => c.Clone()).ToList();
            _formula = cell._formula is null
                ? null
                : FormulaText.FromR1C1(FormulaText.ToR1C1(cell._formula, cell.Row, cell.Column), Row, Column);
        }

        internal void CopyFrom(Cell cell)
        {
            _value = cell._value;
            _formula = cell._formula;
            _style = cell._style?.Clone();
            _characters = cell._characters?.Select(c => c.Clone()).ToList();
        }

        /// <summary>Per-character fonts folded into runs, for writing rich text.</summary>
        internal List<(string Text, Font Font)> Runs()
        {
            var text = _value as string ?? string.Empty;
            var baseFont = GetStyle().Font;
            var fonts = Enumerable.Range(0, text.Length).Select(_ => baseFont).ToArray();
            foreach (var setting in _characters ?? [])
            {
                for (var i = Math.Max(0, setting.StartIndex); i < Math.Min(text.Length, setting.StartIndex + setting.Length); i++)
                {
                    fonts[i] = setting.Font;
                }
            }

            var runs = new List<(string, Font)>();
            var start = 0;
            for (var i = 1; i <= text.Length; i++)
            {
                if (i == text.Length || fonts[i].Key() != fonts[start].Key())
                {
                    runs.Add((text.Substring(start, i - start), fonts[start]));
                    start = i;
                }
            }

            return runs;
        }
    }

    /// <summary>An error result such as #DIV/0!.</summary>
    public sealed class ErrorValue
    {
        public ErrorValue(string text) => Text = text;
        public string Text { get; }
        public override string ToString() => Text;
        public override bool Equals(object obj) => obj is ErrorValue e && e.Text == Text;
        public override int GetHashCode() => Text.GetHashCode();
    }

    public class Range
    {
        private readonly Cells _cells;

        internal Range(Cells cells, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            _cells = cells;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        public void ApplyStyle(Style style, StyleFlag flag)
        {
            for (var r = FirstRow; r < FirstRow + RowCount; r++)
            for (var c = FirstColumn; c < FirstColumn + ColumnCount; c++)
            {
                _cells[r, c].SetStyle(style, flag);
            }
        }
    }

    public class Cells : IEnumerable
    {
        internal readonly SortedDictionary<(int Row, int Column), Cell> Store = new();
        internal readonly Dictionary<int, double> RowHeights = new();
        internal readonly Dictionary<int, double> ColumnWidths = new();
        internal readonly HashSet<int> HiddenRows = new();
        internal readonly HashSet<int> HiddenColumns = new();
        internal readonly List<CellArea> MergedAreas = new();
        internal double StandardHeight = 15;
        internal double StandardWidth = 8.43;

        internal Cells(Worksheet worksheet) => Worksheet = worksheet;

        internal Worksheet Worksheet { get; }

        /// <summary>Reading a cell does not create it; it joins the grid once something is written to it.</summary>
        public Cell this[int row, int column] =>
            Store.TryGetValue((row, column), out var cell) ? cell : new Cell(this, row, column);

        public Cell this[string cellName]
        {
            get
            {
                CellsHelper.CellNameToIndex(cellName, out var row, out var column);
                return this[row, column];
            }
        }

        internal void Materialize(Cell cell)
        {
            if (!Store.ContainsKey((cell.Row, cell.Column)))
            {
                Store[(cell.Row, cell.Column)] = cell;
            }
        }

        internal Style DefaultStyleFor(int row, int column) => new Style();

        public int Count => Store.Count;

        public int MaxDataRow => DataCells().Select(c => c.Row).DefaultIfEmpty(-1).Max();
        public int MaxDataColumn => DataCells().Select(c => c.Column).DefaultIfEmpty(-1).Max();
        public int MaxRow => Store.Keys.Select(k => k.Row).DefaultIfEmpty(-1).Max();
        public int MaxColumn => Store.Keys.Select(k => k.Column).DefaultIfEmpty(-1).Max();

        private IEnumerable<Cell> DataCells() => Store.Values.Where(c => c._value is not null || c._formula is not null);

        public IEnumerator GetEnumerator() => Store.Values.ToList().GetEnumerator();

        public CellArea[] GetMergedAreas() => MergedAreas.ToArray();

        /// <summary>Rows that hold cells or carry their own height or hidden state, in order.</summary>
        public RowCollection Rows => new(this);

        /// <summary>Columns that hold cells or carry their own width or hidden state, in order.</summary>
        public ColumnCollection Columns => new(this);

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            MergedAreas.Add(CellArea.CreateCellArea(firstRow, firstColumn, firstRow + totalRows - 1, firstColumn + totalColumns - 1));
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns) =>
            new(this, firstRow, firstColumn, totalRows, totalColumns);

        public double GetRowHeight(int row) => RowHeights.TryGetValue(row, out var h) ? h : StandardHeight;
        public void SetRowHeight(int row, double height) => RowHeights[row] = height;
        public double GetColumnWidth(int column) => ColumnWidths.TryGetValue(column, out var w) ? w : StandardWidth;
        public void SetColumnWidth(int column, double width) => ColumnWidths[column] = width;

        public void InsertRow(int rowIndex) => InsertRows(rowIndex, 1);

        public void InsertRows(int rowIndex, int totalRows) => Shift(rowIndex, totalRows, rows: true);

        public void InsertColumn(int columnIndex) => InsertColumns(columnIndex, 1);

        public void InsertColumns(int columnIndex, int totalColumns) => Shift(columnIndex, totalColumns, rows: false);

        private void Shift(int index, int count, bool rows)
        {
            var moved = Store.Values.Where(c => (rows ? c.Row : c.Column) >= index).ToList();
            foreach (var cell in moved) Store.Remove((cell.Row, cell.Column));
            foreach (var cell in moved)
            {
                if (rows) cell.Row += count; else cell.Column += count;
                Store[(cell.Row, cell.Column)] = cell;
            }

            foreach (var cell in Store.Values.Where(c => c._formula is not null))
            {
                cell._formula = FormulaText.ShiftReferences(cell._formula!, index, count, rows);
            }

            var hidden = rows ? HiddenRows : HiddenColumns;
            var shifted = hidden.Select(k => k >= index ? k + count : k).ToList();
            hidden.Clear();
            hidden.UnionWith(shifted);

            var sizes = rows ? RowHeights : ColumnWidths;
            foreach (var key in sizes.Keys.Where(k => k >= index).OrderByDescending(k => k).ToList())
            {
                sizes[key + count] = sizes[key];
                sizes.Remove(key);
            }

            for (var i = 0; i < MergedAreas.Count; i++)
            {
                var a = MergedAreas[i];
                if (rows)
                {
                    if (a.StartRow >= index) a.StartRow += count;
                    if (a.EndRow >= index) a.EndRow += count;
                }
                else
                {
                    if (a.StartColumn >= index) a.StartColumn += count;
                    if (a.EndColumn >= index) a.EndColumn += count;
                }

                MergedAreas[i] = a;
            }
        }

        public void CopyRows(Cells source, int sourceRowIndex, int destinationRowIndex, int rowNumber)
        {
            for (var i = 0; i < rowNumber; i++)
            {
                var srcRow = sourceRowIndex + i;
                var dstRow = destinationRowIndex + i;
                foreach (var cell in Store.Values.Where(c => c.Row == dstRow).ToList())
                {
                    Store.Remove((cell.Row, cell.Column));
                }

                foreach (var cell in source.Store.Values.Where(c => c.Row == srcRow).ToList())
                {
                    this[dstRow, cell.Column].Copy(cell);
                }

                if (source.RowHeights.TryGetValue(srcRow, out var height)) RowHeights[dstRow] = height;
            }
        }

        internal void CopyFrom(Cells source)
        {
            Store.Clear();
            foreach (var cell in source.Store.Values)
            {
                var copy = new Cell(this, cell.Row, cell.Column);
                copy.CopyFrom(cell);
                Store[(cell.Row, cell.Column)] = copy;
            }

            RowHeights.Clear();
            foreach (var h in source.RowHeights) RowHeights[h.Key] = h.Value;
            ColumnWidths.Clear();
            foreach (var w in source.ColumnWidths) ColumnWidths[w.Key] = w.Value;
            HiddenRows.Clear();
            HiddenRows.UnionWith(source.HiddenRows);
            HiddenColumns.Clear();
            HiddenColumns.UnionWith(source.HiddenColumns);
            MergedAreas.Clear();
            MergedAreas.AddRange(source.MergedAreas);
            StandardHeight = source.StandardHeight;
            StandardWidth = source.StandardWidth;
        }
    }

    /// <summary>A1 / R1C1 reference rewriting for the formulas the stand-in keeps as text.</summary>
    internal static class FormulaText
    {
        // Strings in quotes are skipped; sheet-qualified references keep their prefix.
        private static readonly Regex A1 = new(
            "(\"[^\"]*\")|(?<![A-Za-z0-9_.!])(\\$?)([A-Za-z]{1,3})(\\$?)([0-9]{1,7})(?![A-Za-z0-9_(])",
            RegexOptions.Compiled);

        private static readonly Regex R1C1 = new(
            "(\"[^\"]*\")|R(\\[-?[0-9]+\\]|[0-9]+)?C(\\[-?[0-9]+\\]|[0-9]+)?(?![A-Za-z0-9_(])",
            RegexOptions.Compiled);

        public static string ToR1C1(string formula, int row, int column) =>
            A1.Replace(formula, m =>
            {
                if (m.Groups[1].Success) return m.Value;
                var r = int.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture) - 1;
                var c = CellsHelper.ColumnNameToIndex(m.Groups[3].Value);
                var rowPart = m.Groups[4].Value == "$" ? "R" + (r + 1) : r == row ? "R" : $"R[{r - row}]";
                var colPart = m.Groups[2].Value == "$" ? "C" + (c + 1) : c == column ? "C" : $"C[{c - column}]";
                return rowPart + colPart;
            });

        public static string FromR1C1(string formula, int row, int column) =>
            R1C1.Replace(formula, m =>
            {
                if (m.Groups[1].Success) return m.Value;
                var (r, rAbs) = Part(m.Groups[2].Value, row);
                var (c, cAbs) = Part(m.Groups[3].Value, column);
                return (cAbs ? "$" : "") + CellsHelper.ColumnIndexToName(Math.Max(0, c)) + (rAbs ? "$" : "") + (Math.Max(0, r) + 1);
            });

        private static (int Index, bool Absolute) Part(string text, int origin)
        {
            if (text.Length == 0) return (origin, false);
            if (text.StartsWith("[")) return (origin + int.Parse(text.Trim('[', ']'), CultureInfo.InvariantCulture), false);
            return (int.Parse(text, CultureInfo.InvariantCulture) - 1, true);
        }

        public static string ShiftReferences(string formula, int index, int count, bool rows) =>
            A1.Replace(formula, m =>
            {
                if (m.Groups[1].Success) return m.Value;
                var r = int.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture) - 1;
                var c = CellsHelper.ColumnNameToIndex(m.Groups[3].Value);
                if (rows && r >= index) r += count;
                if (!rows && c >= index) c += count;
                return m.Groups[2].Value + CellsHelper.ColumnIndexToName(c) + m.Groups[4].Value + (r + 1);
            });
    }

    /// <summary>Number format codes the stand-in can render as text.</summary>
    internal static class NumberFormats
    {
        public static string BuiltIn(int id) => id switch
        {
            1 => "0",
            2 => "0.00",
            3 => "#,##0",
            4 => "#,##0.00",
            9 => "0%",
            10 => "0.00%",
            11 => "0.00E+00",
            14 => "m/d/yyyy",
            15 => "d-mmm-yy",
            16 => "d-mmm",
            17 => "mmm-yy",
            18 => "h:mm AM/PM",
            19 => "h:mm:ss AM/PM",
            20 => "h:mm",
            21 => "h:mm:ss",
            22 => "m/d/yyyy h:mm",
            49 => "@",
            _ => "General"
        };

        public static bool IsDateFormat(string code)
        {
            if (string.IsNullOrEmpty(code) || code == "General") return false;
            var stripped = Regex.Replace(code, "\"[^\"]*\"|\\[[^\\]]*\\]|\\\\.", "");
            return Regex.IsMatch(stripped, "[dmyhs]", RegexOptions.IgnoreCase) && !stripped.Contains('#') && !stripped.Contains('0');
        }

        public static string Format(double value, string code, bool isDate)
        {
            if (string.IsNullOrEmpty(code) || code == "General" || code == "@")
            {
                return isDate
                    ? DateTime.FromOADate(value).ToString("M/d/yyyy", CultureInfo.InvariantCulture)
                    : General(value);
            }

            var section = code.Split(';')[0];
            if (isDate || IsDateFormat(section))
            {
                var net = Regex.Replace(section, "\\[[^\\]]*\\]", "")
                    .Replace("\\", "")
                    .Replace("AM/PM", "tt")
                    .Replace("mmm", "MMM")
                    .Replace("yyyy", "yyyy");
                net = Regex.Replace(net, "(?<![hH:])m{1,2}(?!:)(?![^h]*s)", mm => mm.Value.ToUpperInvariant());
                try
                {
                    return DateTime.FromOADate(value).ToString(net, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return DateTime.FromOADate(value).ToString(CultureInfo.InvariantCulture);
                }
            }

            var literal = Regex.Replace(section, "\\[[^\\]]*\\]|_.|\\*.", "").Replace("\"", "").Replace("\\", "");
            try
            {
                return value.ToString(literal, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return General(value);
            }
        }

        private static string General(double value)
        {
            var text = value.ToString("0.##########", CultureInfo.InvariantCulture);
            return text.Length > 11 && Math.Abs(value) >= 1e11 ? value.ToString("0.#####E+00", CultureInfo.InvariantCulture) : text;
        }
    }
}
