// Stand-in for Aspose.Cells (package not served): workbook, worksheets, options, licence and the
// small supporting types the callers use. Reading and writing is in OpenXmlIo.cs; PDF and non-XLSX
// formats go through LibreOffice headless (Office.cs).
using System.Collections;
using System.Drawing;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using Aspose.Cells.Pivot;

namespace Aspose.Cells
{
    /// <summary>
    /// Workbooks load by sniffing the leading bytes, reading xlsx or xlsm directly and converting
    /// anything else to xlsx first, and saving runs the same path backwards. PDF page callbacks are
    /// replayed after a whole-document render, and licence, interrupt and formula handling are much
    /// thinner than in Aspose.Cells.
    /// </summary>
    public enum SaveFormat { Auto, Xlsx, Xlsm, Xls, Csv, Pdf, Html, SpreadsheetML, Ods }

    public enum LoadFormat { Auto, Xlsx, Xlsm, Xlsb, Excel97To2003, Csv, SpreadsheetML, Html, MHtml, Ods, Unknown }

    public enum FileFormatType { Unknown, Xlsx, Xlsm, Xlsb, Excel97To2003, Csv, SpreadsheetML, Html, MHtml, Ods, Ooxml }

    public enum ExceptionType
    {
        Chart, DataType, DataValidation, ConditionalFormatting, FileFormat, Formula, InvalidData,
        InvalidOperator, IncorrectPassword, License, Limitation, PageSetup, PivotTable, Shape, Sparkline,
        SheetName, SheetType, Interrupted, IO, Permission, UnsupportedFeature, UnsupportedStream,
        UndisclosedInformation, FileCorrupted, OperationInterrupted
    }

    public enum BackgroundType { None, Solid, Gray50, Gray75, Gray25 }

    public enum TextAlignmentType { General, Left, Center, Right, Justify, Fill, Top, Bottom, Distributed, CenterAcross }

    public enum FontUnderlineType { None, Single, Double, Accounting, DoubleAccounting }

    public enum TextStrikeType { None, Single, Double }

    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder, DiagonalDown, DiagonalUp }

    public enum CellBorderType { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair }

    public enum CellValueType { IsNull, IsString, IsNumeric, IsBool, IsDateTime, IsError, IsUnknown }

    public enum ErrorCheckType { InconsistFormula, InconsistRange, TextNumber, TextDate, UnproctedFormula, EmptyCellRef, EvaluationError }

    public enum PdfOptimizationType { Standard, MinimumSize }

    public enum PdfCompliance { None, Pdf15, PdfA1a, PdfA1b }

    public enum ResourceLoadingType { Default, Skip, UserProvided }

    public class CellsException : Exception
    {
        public CellsException(ExceptionType code, string message) : base(message) => Code = code;

        public ExceptionType Code { get; }
    }

    /// <summary>Interrupt() makes the next load, recalculation or save stop with an Interrupted CellsException.</summary>
    public class InterruptMonitor
    {
        private volatile bool _interrupted;

        public void Interrupt() => _interrupted = true;

        /// <summary>
        /// Checked only before a load, recalculation or save begins, so an interrupt raised during
        /// one lets it run to the end, whereas Aspose.Cells also stops part-way.
        /// </summary>
        internal void Check()
        {
            if (_interrupted) throw new CellsException(ExceptionType.Interrupted, "The process is interrupted.");
        }
    }

    /// <summary>
    /// The stand-in has no licence key format of its own: it accepts a readable, non-empty licence
    /// stream and refuses a missing or empty one, so a missing licence never passes.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead || (stream.CanSeek && stream.Length - stream.Position <= 0))
            {
                throw new CellsException(ExceptionType.License, "The license is invalid.");
            }
        }

        public void SetLicense(string licenseName)
        {
            if (string.IsNullOrEmpty(licenseName) || !File.Exists(licenseName))
            {
                throw new CellsException(ExceptionType.License, "Cannot find license '" + licenseName + "'.");
            }

            using var stream = File.OpenRead(licenseName);
            SetLicense(stream);
        }
    }

    public class FormulaSettings
    {
        public bool CalculateOnOpen { get; set; }
    }

    public class WorkbookSettings
    {
        public string Password { get; set; }
        public bool Date1904 { get; set; }
        public FormulaSettings FormulaSettings { get; } = new();
        public IStreamProvider ResourceProvider { get; set; }
    }

    public class StreamProviderOptions
    {
        public string DefaultPath { get; set; }
        public Stream Stream { get; set; }
        public ResourceLoadingType ResourceLoadingType { get; set; }
    }

    public interface IStreamProvider
    {
        void InitStream(StreamProviderOptions options);
        void CloseStream(StreamProviderOptions options);
    }

    public class LoadOptions
    {
        public LoadOptions() { }
        public LoadOptions(LoadFormat loadFormat) => LoadFormat = loadFormat;
        public LoadFormat LoadFormat { get; }
        public string Password { get; set; }
        public InterruptMonitor InterruptMonitor { get; set; }
    }

    public class HtmlLoadOptions : LoadOptions
    {
        public HtmlLoadOptions() : base(LoadFormat.Html) { }
        public HtmlLoadOptions(LoadFormat loadFormat) : base(loadFormat) { }
        public IStreamProvider StreamProvider { get; set; }
    }

    public abstract class SaveOptions
    {
        public abstract SaveFormat SaveFormat { get; }
    }

    public class PdfSaveOptions : SaveOptions
    {
        public override SaveFormat SaveFormat => SaveFormat.Pdf;
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public PdfOptimizationType OptimizationType { get; set; }
        public PdfCompliance Compliance { get; set; }
        public bool EmbedStandardWindowsFonts { get; set; }

        /// <summary>Told of each page of the PDF once the whole document has been rendered (the stand-in renders in one pass).</summary>
        public Rendering.IPageSavingCallback PageSavingCallback { get; set; }
    }

    public class FileFormatInfo
    {
        internal FileFormatInfo(FileFormatType type, LoadFormat loadFormat, bool encrypted)
        {
            FileFormatType = type;
            LoadFormat = loadFormat;
            IsEncrypted = encrypted;
        }

        public FileFormatType FileFormatType { get; }
        public LoadFormat LoadFormat { get; }
        public bool IsEncrypted { get; }
    }

    /// <summary>Detects the format from the first bytes of the content.</summary>
    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string fileName)
        {
            using var stream = File.OpenRead(fileName);
            var info = DetectFileFormat(stream);
            if (info.LoadFormat == LoadFormat.Unknown && fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            {
                return new FileFormatInfo(FileFormatType.Csv, LoadFormat.Csv, false);
            }

            return info;
        }

        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            var start = stream.Position;
            var head = new byte[Math.Min(1 << 20, Math.Max(0, stream.Length - start))];
            var read = 0;
            while (read < head.Length)
            {
                var n = stream.Read(head, read, head.Length - read);
                if (n == 0) break;
                read += n;
            }

            stream.Position = start;
            return Detect(head.AsSpan(0, read));
        }

        internal static FileFormatInfo Detect(ReadOnlySpan<byte> head)
        {
            if (head.Length >= 4 && head[0] == 0x50 && head[1] == 0x4B)
            {
                var text = System.Text.Encoding.ASCII.GetString(head);
                if (text.Contains("xl/vbaProject")) return new(FileFormatType.Xlsm, LoadFormat.Xlsm, false);
                if (text.Contains("mimetypeapplication/vnd.oasis")) return new(FileFormatType.Ods, LoadFormat.Ods, false);
                if (text.Contains(".bin") && text.Contains("xl/workbook.bin")) return new(FileFormatType.Xlsb, LoadFormat.Xlsb, false);
                return new(FileFormatType.Xlsx, LoadFormat.Xlsx, false);
            }

            if (head.Length >= 8 && head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0)
            {
                // An encrypted OOXML package is a compound file holding an EncryptedPackage stream.
                var unicode = System.Text.Encoding.Unicode.GetString(head.ToArray());
                if (unicode.Contains("EncryptedPackage")) return new(FileFormatType.Ooxml, LoadFormat.Xlsx, true);
                return new(FileFormatType.Excel97To2003, LoadFormat.Excel97To2003, unicode.Contains("EncryptionInfo"));
            }

            var start = System.Text.Encoding.UTF8.GetString(head.Slice(0, Math.Min(head.Length, 4096))).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (start.StartsWith("<?xml") && start.Contains("urn:schemas-microsoft-com:office:spreadsheet"))
                return new(FileFormatType.SpreadsheetML, LoadFormat.SpreadsheetML, false);
            if (start.StartsWith("MIME-Version", StringComparison.OrdinalIgnoreCase))
                return new(FileFormatType.MHtml, LoadFormat.MHtml, false);
            if (start.StartsWith("<", StringComparison.Ordinal) && start.IndexOf("<html", StringComparison.OrdinalIgnoreCase) >= 0)
                return new(FileFormatType.Html, LoadFormat.Html, false);
            return new(FileFormatType.Unknown, LoadFormat.Unknown, false);
        }
    }

    public class CalculationData
    {
        internal CalculationData(string functionName, Worksheet worksheet, Cell cell)
        {
            FunctionName = functionName;
            Worksheet = worksheet;
            Cell = cell;
        }

        public string FunctionName { get; }
        public Worksheet Worksheet { get; }
        public Workbook Workbook => Worksheet.Workbook;
        public Cell Cell { get; }
        public object CalculatedValue { get; set; }
    }

    public abstract class AbstractCalculationEngine
    {
        public virtual bool ProcessBuiltInFunctions => false;
        public abstract void Calculate(CalculationData data);
    }

    public class CalculationOptions
    {
        public bool IgnoreError { get; set; }
        public AbstractCalculationEngine CustomEngine { get; set; }
    }

    public class Workbook : IDisposable
    {
        private int _nextTabId = 1;

        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
            Worksheets.Add("Sheet1");
        }

        public Workbook(string file) : this(file, new LoadOptions()) { }

        public Workbook(string file, LoadOptions options)
        {
            Worksheets = new WorksheetCollection(this);
            options?.InterruptMonitor?.Check();
            using var stream = File.OpenRead(file);
            Load(stream, options, file);
        }

        public Workbook(Stream stream) : this(stream, new LoadOptions()) { }

        public Workbook(Stream stream, LoadOptions options)
        {
            Worksheets = new WorksheetCollection(this);
            options?.InterruptMonitor?.Check();
            Load(stream, options, null);
        }

        public WorksheetCollection Worksheets { get; }
        public WorkbookSettings Settings { get; } = new();
        public InterruptMonitor InterruptMonitor { get; set; }

        internal int NextTabId() => _nextTabId++;

        internal void SeenTabId(int id) => _nextTabId = Math.Max(_nextTabId, id + 1);

        public Style CreateStyle() => new Style();

        private void Load(Stream stream, LoadOptions options, string fileName)
        {
            var info = FileFormatUtil.DetectFileFormat(stream);
            // Encrypted files always fail here, even with the right password; Aspose.Cells
            // decrypts them using LoadOptions.Password.
            if (info.IsEncrypted)
            {
                throw new CellsException(
                    ExceptionType.IncorrectPassword,
                    string.IsNullOrEmpty(options?.Password)
                        ? "Please provide password for the Workbook file."
                        : "Invalid password: encrypted workbooks cannot be opened by this build.");
            }

            var format = options is null || options.LoadFormat == LoadFormat.Auto ? info.LoadFormat : options.LoadFormat;
            if (format is LoadFormat.Xlsx or LoadFormat.Xlsm)
            {
                OpenXmlIo.Read(this, stream);
                return;
            }

            if (format == LoadFormat.Unknown)
            {
                throw new CellsException(ExceptionType.FileFormat, "This file's format is not supported or you don't specify a correct format.");
            }

            // Other formats are converted to xlsx by LibreOffice first.
            using var xlsx = Office.ConvertStream(stream, Office.Extension(format), "xlsx");
            OpenXmlIo.Read(this, xlsx);
        }

        public void CalculateFormula() => CalculateFormula(new CalculationOptions());

        /// <summary>
        /// The stand-in has no formula engine of its own: formulas that are a single call handled by
        /// the custom engine (such as NOW() or TODAY()) are recalculated, every other cell keeps the
        /// result cached in the file.
        /// </summary>
        public void CalculateFormula(CalculationOptions options)
        {
            InterruptMonitor?.Check();
            // IgnoreError is never read here, though Aspose.Cells uses it to decide whether
            // calculation errors are ignored.
            if (options?.CustomEngine is null) return;
            foreach (var sheet in Worksheets)
            foreach (var cell in sheet.Cells.Store.Values.Where(c => c._formula is not null))
            {
                // Only a zero-argument call such as TODAY() matches, so SUM(A1) or =A1+1 are
                // skipped. ProcessBuiltInFunctions is never read, so built-in names reach the
                // engine whatever it returns, whereas Aspose.Cells passes them only when it is
                // true.
                var match = System.Text.RegularExpressions.Regex.Match(cell._formula!, @"^\s*([A-Za-z][A-Za-z0-9.]*)\(\s*\)\s*$");
                if (!match.Success) continue;
                var data = new CalculationData(match.Groups[1].Value, sheet, cell);
                options.CustomEngine.Calculate(data);
                if (data.CalculatedValue is not null) cell._value = data.CalculatedValue;
            }
        }

        public void Save(string fileName) => Save(fileName, Office.FormatFromExtension(fileName));

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using var stream = File.Create(fileName);
            Save(stream, saveFormat);
        }

        public void Save(string fileName, SaveOptions saveOptions)
        {
            using var stream = File.Create(fileName);
            Save(stream, saveOptions);
        }

        public void Save(Stream stream, SaveOptions saveOptions)
        {
            // Only PageSavingCallback is taken from PdfSaveOptions: OnePagePerSheet,
            // AllColumnsInOnePagePerSheet, OptimizationType, Compliance and
            // EmbedStandardWindowsFonts are ignored here, while Aspose.Cells applies them to the
            // rendering.
            if (saveOptions is not PdfSaveOptions { PageSavingCallback: { } callback })
            {
                Save(stream, saveOptions.SaveFormat);
                return;
            }

            using var pdf = new MemoryStream();
            Save(pdf, SaveFormat.Pdf);
            var count = Rendering.PdfPages.Count(pdf.ToArray());
            // Start and end run in pairs per page only after the PDF exists, so nothing a callback
            // does alters the output.
            for (var index = 0; index < count; index++)
            {
                callback.PageStartSaving(new Rendering.PageStartSavingArgs(index, count));
                callback.PageEndSaving(new Rendering.PageEndSavingArgs(index, count));
            }

            pdf.Position = 0;
            pdf.CopyTo(stream);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            InterruptMonitor?.Check();
            if (saveFormat is SaveFormat.Xlsx or SaveFormat.Auto or SaveFormat.Xlsm)
            {
                OpenXmlIo.Write(this, stream);
                return;
            }

            using var xlsx = new MemoryStream();
            OpenXmlIo.Write(this, xlsx);
            xlsx.Position = 0;
            using var converted = Office.ConvertStream(xlsx, "xlsx", Office.Extension(saveFormat));
            converted.CopyTo(stream);
        }

        public void Dispose() { }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _sheets = new();
        private readonly Workbook _workbook;

        internal WorksheetCollection(Workbook workbook) => _workbook = workbook;

        public int Count => _sheets.Count;
        public int ActiveSheetIndex { get; set; }

        public Worksheet this[int index] => _sheets[index];

        /// <summary>Null when no sheet has the name (names compare without regard to case).</summary>
        public Worksheet this[string sheetName] =>
            _sheets.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));

        public Worksheet Add(string sheetName)
        {
            if (this[sheetName] is not null)
            {
                throw new CellsException(ExceptionType.SheetName, "The same worksheet name already exists.");
            }

            var sheet = new Worksheet(_workbook, sheetName, _workbook.NextTabId());
            _sheets.Add(sheet);
            return sheet;
        }

        internal Worksheet AddLoaded(string name, int tabId)
        {
            var sheet = new Worksheet(_workbook, name, tabId);
            _workbook.SeenTabId(tabId);
            _sheets.Add(sheet);
            return sheet;
        }

        public void RemoveAt(int index) => _sheets.RemoveAt(index);

        public void RemoveAt(string name) => _sheets.Remove(this[name]);

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, string name, int tabId)
        {
            Workbook = workbook;
            Name = name;
            TabId = tabId;
            Cells = new Cells(this);
            Shapes = new ShapeCollection();
            Pictures = new PictureCollection(this);
            Charts = new ChartCollection(this);
        }

        public Workbook Workbook { get; }
        public string Name { get; set; }
        public int TabId { get; }
        public int Index => Workbook.Worksheets.ToList().IndexOf(this);
        public Cells Cells { get; }
        public bool IsVisible { get; set; } = true;
        public Color TabColor { get; set; } = Color.Empty;
        public string ActiveCell { get; set; } = "A1";
        public int FirstVisibleRow { get; set; }
        public int FirstVisibleColumn { get; set; }
        public ShapeCollection Shapes { get; }
        public PictureCollection Pictures { get; }
        public ChartCollection Charts { get; }
        public CommentCollection Comments { get; } = new();
        public PivotTableCollection PivotTables { get; } = new();
        public ErrorCheckOptionCollection ErrorCheckOptions { get; } = new();

        /// <summary>Copies contents and formats (not the name) from the source sheet.</summary>
        public void Copy(Worksheet sourceSheet)
        {
            // Charts and pivot tables are left as they were, unlike Aspose.Cells, which copies
            // those with the rest of the sheet.
            Cells.CopyFrom(sourceSheet.Cells);
            IsVisible = sourceSheet.IsVisible;
            TabColor = sourceSheet.TabColor;
            Comments.CopyFrom(sourceSheet.Comments);
            Shapes.CopyFrom(sourceSheet.Shapes);
            Pictures.CopyFrom(sourceSheet.Pictures);
        }

        /// <summary>Widens each column to fit its longest displayed text (about one width unit per character).</summary>
        public void AutoFitColumns()
        {
            foreach (var column in Cells.Store.Values.Where(c => c._value is not null).GroupBy(c => c.Column))
            {
                // Width is estimated here, not measured with font metrics as in Aspose.Cells: the
                // longest line, scaled by font size over 11, times 1.1 plus 1, clamped between
                // StandardWidth and 255; a 20-character line at 22pt gives 40 * 1.1 + 1 = 45.
                var longest = column.Max(c => c.DisplayStringValue.Split('\n').Max(l => l.Length * (c.GetStyle().Font.Size / 11d)));
                Cells.SetColumnWidth(column.Key, Math.Min(255, Math.Max(Cells.StandardWidth, longest * 1.1 + 1)));
            }
        }

        /// <summary>Widens one column to fit its longest displayed text, as <see cref="AutoFitColumns"/> does for all.</summary>
        public void AutoFitColumn(int columnIndex)
        {
            var cells = Cells.Store.Values.Where(c => c._value is not null && c.Column == columnIndex).ToList();
            if (cells.Count == 0)
            {
                return;
            }

            var longest = cells.Max(c => c.DisplayStringValue.Split('\n').Max(l => l.Length * (c.GetStyle().Font.Size / 11d)));
            Cells.SetColumnWidth(columnIndex, Math.Min(255, Math.Max(Cells.StandardWidth, longest * 1.1 + 1)));
        }
    }

    public class Comment
    {
        internal Comment(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        public string Note { get; set; }
        public bool AutoSize { get; set; }
        public bool IsVisible { get; set; }
        public string Author { get; set; } = string.Empty;
    }

    public class CommentCollection : IEnumerable<Comment>
    {
        private readonly List<Comment> _comments = new();

        public int Count => _comments.Count;
        public Comment this[int index] => _comments[index];
        public Comment this[int row, int column] => _comments.FirstOrDefault(c => c.Row == row && c.Column == column);

        public int Add(int row, int column)
        {
            _comments.Add(new Comment(row, column));
            return _comments.Count - 1;
        }

        internal void CopyFrom(CommentCollection source)
        {
            _comments.Clear();
            foreach (var c in source._comments)
            {
                _comments.Add(new Comment(c.Row, c.Column) { Note = c.Note, AutoSize = c.AutoSize, IsVisible = c.IsVisible, Author = c.Author });
            }
        }

        public IEnumerator<Comment> GetEnumerator() => _comments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ErrorCheckOption
    {
        internal readonly Dictionary<ErrorCheckType, bool> Checks = new();
        internal readonly List<CellArea> Ranges = new();

        public void SetErrorCheck(ErrorCheckType errorCheckType, bool isCheck) => Checks[errorCheckType] = isCheck;
        public bool IsErrorCheck(ErrorCheckType errorCheckType) => !Checks.TryGetValue(errorCheckType, out var on) || on;
        public int AddRange(CellArea ca)
        {
            Ranges.Add(ca);
            return Ranges.Count - 1;
        }
    }

    public class ErrorCheckOptionCollection : IEnumerable<ErrorCheckOption>
    {
        private readonly List<ErrorCheckOption> _options = new();

        public int Count => _options.Count;
        public ErrorCheckOption this[int index] => _options[index];

        public int Add()
        {
            _options.Add(new ErrorCheckOption());
            return _options.Count - 1;
        }

        public IEnumerator<ErrorCheckOption> GetEnumerator() => _options.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells.Pivot
{
    /// <summary>Pivot tables are not read by the stand-in, so loaded sheets have none.</summary>
    public class PivotTable
    {
        public CellArea TableRange1 { get; internal set; }
        public CellArea TableRange2 { get; internal set; }
    }

    public class PivotTableCollection : IEnumerable<PivotTable>
    {
        private readonly List<PivotTable> _tables = new();
        public int Count => _tables.Count;
        public PivotTable this[int index] => _tables[index];
        public void Clear() => _tables.Clear();
        public IEnumerator<PivotTable> GetEnumerator() => _tables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
