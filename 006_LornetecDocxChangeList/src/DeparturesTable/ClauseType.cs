using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>Enum to describe whether a clause departures is a normal text clause,  a clause with a sectionHeader or a main section break</summary>
[Flags]
public enum ClauseType
{
    /// <summary> Default, no info about the clause.</summary>
    None = 0,
    /// <summary> The clause contains normal text.</summary>
    Text = 1,
    /// <summary> The clause is a section header clause.</summary>
    SectionHeader = 2,
    /// <summary> The clause is the start of a section.</summary>
    MainSection = 4,
}

/// <summary>
/// Contract for writing a list of departures to an output file; implementations decide the format,
/// and the list order is the order the entries are given in.
/// </summary>
internal interface IDeparturesRenderer
{
    /// <summary>
    /// The subtitle is passed through to the rendered output together with the departures.
    /// </summary>
    void RenderDepartures(
      IList<Departure> departures,
      FilePath outputPath,
      string subtitle);
}
