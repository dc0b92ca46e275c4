/*
 * Records a section's first block index, page setup and source path.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal readonly record struct PageSectionSpan(int FirstBlockIndex, PageSetup PageSetup, string SectionSourcePath);
