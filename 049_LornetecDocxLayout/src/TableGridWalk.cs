/*
 * Places one table row's cells on grid columns. Placement starts at the gridBefore count and each
 * cell advances the column by its gridSpan. Cells nested in content controls or custom XML
 * wrappers are flattened in document order, and row properties are skipped. When a diagnostics
 * list is supplied, row-level exceptions and unknown content add diagnostics instead of cells. The
 * local AddCell closure shares the cells list and the running column with the loop.
 */
using D=DocumentFormat.OpenXml.Wordprocessing;namespace Lornetec.Docx.Layout.Parsing;using Lornetec.Docx.Layout.Model;using DocumentFormat.OpenXml;internal static class TableGridWalk{internal static RowWalk WalkRow(D.TableRow row,string sourcePath="",List<Diagnostic>? diagnostics=null)
{var pr=row.GetFirstChild<D.TableRowProperties>();int before=CountInt(pr?.GetFirstChild<D.GridBefore>()?.Val?.InnerText);int after=CountInt(pr?.GetFirstChild<D.GridAfter>()?.Val?.InnerText);var cells=new List<WalkedCell>();int column=before,rawElement=0,unsupportedElement=0;foreach(var child in row.ChildElements){switch(child){case D.TableCell cell:AddCell(cell);break;case D.SdtCell sdtCell:var sdtCells=new List<D.TableCell>();AddCells(sdtCell,sdtCells);if(sdtCells.Count==0){if(diagnostics is not null)diagnostics.Add(new Diagnostic("content-control-empty",DiagnosticSeverity.Info,"A table-cell content control did not contain any table cells.",$"{sourcePath}/sdt[{rawElement++}]"));continue;}rawElement++;foreach(var nestedCell in sdtCells)AddCell(nestedCell);break;case D.CustomXmlCell customXmlCell:var customXmlCells=new List<D.TableCell>();AddCells(customXmlCell,customXmlCells);foreach(var customXmlRowCell in customXmlCells)AddCell(customXmlRowCell);break;case D.TableRowProperties:break;case D.TablePropertyExceptions pe:var peOnDocx=string.Join(", ",pe.ChildElements.Where(c=>c is not OpenXmlMiscNode and not D.TableWidth and not D.TableBorders).Select(c=>c.LocalName));if(peOnDocx.Length>0&&diagnostics is not null)
diagnostics.Add(new Diagnostic("table-row-property-exceptions-unsupported",DiagnosticSeverity.Info,"w:tblPrEx row-level table-property exceptions are not applied yet, except w:tblW and w:tblBorders (carried: "+peOnDocx+").",$"{sourcePath}/tblPrEx"));break;default:if(child is not OpenXmlMiscNode&&!OoxmlMarkup.IsContentlessMarker(child)&&diagnostics is not null)diagnostics.Add(new Diagnostic("table-row-content-unsupported",DiagnosticSeverity.Warning,"Unsupported table row content '"+child.LocalName+"' was dropped.",$"{sourcePath}/{child.LocalName}[{unsupportedElement++}]"));break;}}
return new(before,after,cells);
// A missing, zero or negative gridSpan counts as 1. With gridBefore 2 and spans 1 and 3, the cells
// start at columns 2 and 3 and the column ends at 6.
void AddCell(D.TableCell cell){var tcPr=TableCellPropertiesFold.Resolve(cell);int span=Math.Max(1,OoxmlToken.LenientInt(tcPr?.GetFirstChild<D.GridSpan>()?.Val?.InnerText)??1);cells.Add(new(cell,tcPr,span,column));column+=span;}}
/// <summary>
/// For a content control, only the cells under its content element are collected, and nothing is
/// collected if that element is absent. Nested wrappers recurse, and any other child is ignored.
/// </summary>
static void AddCells(OpenXmlElement parent,List<D.TableCell> cells)
{OpenXmlElement? content=parent is D.SdtCell sdt?sdt.GetFirstChild<D.SdtContentCell>():parent;if(content is null)return;foreach(var child in content.ChildElements)switch(child){case D.TableCell cell:cells.Add(cell);break;case D.SdtCell or D.CustomXmlCell:AddCells(child,cells);break;}}
/// <summary>
/// A missing, unparsable or negative count becomes 0.
/// </summary>
static int CountInt(string? value)=>Math.Max(0,OoxmlToken.LenientInt(value)??0);
/// <summary>
/// EndColumn is exclusive, so it is the next cell's StartColumn.
/// </summary>
internal readonly record struct WalkedCell(D.TableCell Cell,D.TableCellProperties? Properties,int GridSpan,int StartColumn){public int EndColumn=>StartColumn+GridSpan;}
// RowWalk.Cells may be empty for an otherwise present row; ColumnSpan remains grid-before + grid-after.
internal readonly record struct RowWalk(int GridBefore,int GridAfter,IReadOnlyList<WalkedCell> Cells){public int ColumnSpan=>(Cells.Count==0?GridBefore:Cells[^1].EndColumn)+GridAfter;}}
