// Stand-in for Aspose.Cells (package not served): shapes, pictures, charts and page measuring.
// Charts and pictures are not read from files by the stand-in (loaded sheets have none); text boxes
// and pictures the callers add are kept with the sheet in memory; the xlsx writer does not write drawings.
using System.Collections;
using System.Drawing;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;

namespace Aspose.Cells
{
    public enum FillType { Automatic, None, Solid, Gradient, Texture, Pattern }
}

namespace Aspose.Cells.Drawing
{

    public class SolidFill
    {
        public Color Color { get; set; } = Color.Empty;
    }

    public class FillFormat
    {
        public FillType FillType { get; set; } = FillType.Automatic;
        public SolidFill SolidFill { get; } = new();
    }

    public class LineFormat
    {
        public double Weight { get; set; } = 0.75;
        public SolidFill SolidFill { get; } = new();
    }

    public class Shape
    {
        public int UpperLeftRow { get; set; }
        public int UpperLeftColumn { get; set; }
        public int UpperDeltaX { get; set; }
        public int UpperDeltaY { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public class TextBox : Shape
    {
        public string Text { get; set; } = string.Empty;
        public Font Font { get; } = new();
        public FillFormat Fill { get; } = new();
        public LineFormat Line { get; } = new();
        public TextAlignmentType TextHorizontalAlignment { get; set; } = TextAlignmentType.Left;
        public TextAlignmentType TextVerticalAlignment { get; set; } = TextAlignmentType.Top;

        internal TextBox Clone()
        {
            var copy = new TextBox
            {
                UpperLeftRow = UpperLeftRow, UpperLeftColumn = UpperLeftColumn, Top = Top, Left = Left,
                Height = Height, Width = Width, Text = Text,
                TextHorizontalAlignment = TextHorizontalAlignment, TextVerticalAlignment = TextVerticalAlignment
            };
            copy.Font.Color = Font.Color;
            copy.Font.Size = Font.Size;
            copy.Font.IsBold = Font.IsBold;
            copy.Fill.FillType = Fill.FillType;
            copy.Fill.SolidFill.Color = Fill.SolidFill.Color;
            copy.Line.Weight = Line.Weight;
            copy.Line.SolidFill.Color = Line.SolidFill.Color;
            return copy;
        }
    }

    public class ShapeCollection : IEnumerable<Shape>
    {
        internal readonly List<Shape> Items = new();

        public int Count => Items.Count;
        public Shape this[int index] => Items[index];

        public TextBox AddTextBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            var box = new TextBox
            {
                UpperLeftRow = upperLeftRow, Top = top, UpperLeftColumn = upperLeftColumn, Left = left,
                Height = height, Width = width
            };
            Items.Add(box);
            return box;
        }

        internal void CopyFrom(ShapeCollection source)
        {
            Items.Clear();
            Items.AddRange(source.Items.OfType<TextBox>().Select(t => t.Clone()));
        }

        public IEnumerator<Shape> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Picture : Shape
    {
        internal Picture(byte[] data) => Data = data;

        public byte[] Data { get; }

        /// <summary>Writes the picture's own image data (the stand-in does not re-encode it).</summary>
        public void ToImage(Stream stream, ImageOrPrintOptions options) => stream.Write(Data, 0, Data.Length);
    }

    public class ChartShape : Shape
    {
    }
}

namespace Aspose.Cells
{
    public class PictureCollection : IEnumerable<Picture>
    {
        private readonly List<Picture> _pictures = new();
        private readonly Worksheet _sheet;

        internal PictureCollection(Worksheet sheet) => _sheet = sheet;

        public int Count => _pictures.Count;
        public Picture this[int index] => _pictures[index];

        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream)
        {
            using var copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            _pictures.Add(new Picture(copy.ToArray()) { UpperLeftRow = upperLeftRow, UpperLeftColumn = upperLeftColumn });
            return _pictures.Count - 1;
        }

        internal void CopyFrom(PictureCollection source)
        {
            _pictures.Clear();
            foreach (var p in source._pictures)
            {
                _pictures.Add(new Picture(p.Data)
                {
                    UpperLeftRow = p.UpperLeftRow, UpperLeftColumn = p.UpperLeftColumn, UpperDeltaX = p.UpperDeltaX,
                    UpperDeltaY = p.UpperDeltaY
                });
            }
        }

        public IEnumerator<Picture> GetEnumerator() => _pictures.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells.Charts
{
    /// <summary>Charts are not read by the stand-in, so a loaded sheet's collection is empty.</summary>
    public class Chart
    {
        internal Chart(Worksheet worksheet) => Worksheet = worksheet;

        public Worksheet Worksheet { get; }
        public ChartShape ChartObject { get; } = new();

        /// <summary>
        /// This always throws, whereas Aspose.Cells draws the chart into the stream in the image
        /// type chosen in the options.
        /// </summary>
        public void ToImage(Stream stream, ImageOrPrintOptions options) =>
            throw new CellsException(ExceptionType.UnsupportedFeature, "Chart rendering is not available in this build.");
    }

    public class ChartCollection : IEnumerable<Chart>
    {
        private readonly List<Chart> _charts = new();

        internal ChartCollection(Worksheet worksheet) { }

        public int Count => _charts.Count;
        public Chart this[int index] => _charts[index];
        public void RemoveAt(int index) => _charts.RemoveAt(index);
        public IEnumerator<Chart> GetEnumerator() => _charts.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells.Rendering
{
    public enum ImageType { Png, Jpeg, Bmp, Gif, Tiff, Emf, Svg }

    public enum TiffCompression { CompressionNone, CompressionRle, CompressionLZW, CompressionCCITT3, CompressionCCITT4 }

    public class ImageOrPrintOptions
    {
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public ImageType ImageType { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
        public TiffCompression TiffCompression { get; set; }
    }

    /// <summary>
    /// Measures a sheet laid out on one page: the used range's column widths (character units at
    /// 7 px each plus 5 px padding, 96 dpi) and row heights (points).
    /// </summary>
    public class SheetRender
    {
        private readonly Worksheet _sheet;
        private readonly ImageOrPrintOptions _options;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            _sheet = worksheet;
            _options = options;
        }

        /// <summary>
        /// A sheet with data gives exactly one page and an empty sheet gives none, and the stored
        /// options play no part. Aspose.Cells instead splits a sheet into pages by its page setup,
        /// unless options such as OnePagePerSheet say otherwise.
        /// </summary>
        public int PageCount => _sheet.Cells.MaxDataRow < 0 ? 0 : 1;

        public float[] GetPageSizeInch(int pageIndex)
        {
            if (pageIndex != 0 || PageCount == 0) throw new ArgumentOutOfRangeException(nameof(pageIndex));
            var cells = _sheet.Cells;
            var widthPx = Enumerable.Range(0, cells.MaxDataColumn + 1).Sum(c => cells.GetColumnWidth(c) * 7 + 5);
            var heightPt = Enumerable.Range(0, cells.MaxDataRow + 1).Sum(r => cells.GetRowHeight(r));
            return [(float)(widthPx / 96d), (float)(heightPt / 72d)];
        }
    }
}
