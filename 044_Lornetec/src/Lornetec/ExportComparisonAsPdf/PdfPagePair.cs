/*
 * A left/right page index pair, serialized through a record-array JSON converter.
 */
using Newtonsoft.Json;

namespace Lornetec.ExportComparisonAsPdf;

[JsonConverter(typeof(Lornetec.Json.RecordArrayConverter))]
public record PdfPagePair(int? Left, int? Right);
