/*
 * Declares two plain enums whose members take int values from zero, in declaration order.
 */
namespace ElraVan.WebHost.ComparisonViewer {
using Newtonsoft.Json;

public enum ComparisonViewerConfigMode {
  Inline,
  SideBySide,
}

public enum DocumentType {

  Document,

  Workbook,

  Slides,

}
}
