namespace Lornetec.Bind.Pdf.Assemble;

using System.Collections.Generic;

/// <summary>Derived content of a page.</summary>
internal readonly record struct PageContent(IReadOnlyList<Extent> Content,IReadOnlyList<Extent> Redactions,string Ink="0 g",Extent? InkArea=null);
