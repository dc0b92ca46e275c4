/*
 * Lets content carry an optional, settable list of run ids.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content.Custom;

public interface IRunProvenance
{
    IReadOnlyList<string>? RunIds { get; set; }
}
