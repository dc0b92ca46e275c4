/*
 * Holds a section break's w:sectPr, its carrying block and the preceding block.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal record SectInfo(XElement? PrevBlock, XElement Para, XElement SectPr);
