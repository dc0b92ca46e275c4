using System.Collections.Generic;
using Lornetec.Xlsx.ChangeList.Events;
using static Lornetec.Xlsx.ChangeList.Events.EditScope;
namespace Lornetec.Xlsx.ChangeList;

#region interface

/// <summary>
/// Models a registry of workbook events
/// </summary>
public interface IEventRegistry
{
    /// <summary>
    /// Registers a new workbook event
    /// </summary>
    void Add(WorkbookEvent workbookEvent);

    /// <summary>
    /// Retrieves the existing stash of worksheet events
    /// </summary>
    IWorksheetEventRegistry GetWorksheetEventRegistry(WorksheetId id);

    /// <summary>
    /// Purges the underlying cached event information
    /// </summary>
    void Clear();
}

/// <summary>
/// Models operations on a worksheet
/// </summary>
public interface IWorksheetEventRegistry
{
    /// <summary>
    /// Registers a new worksheet event
    /// </summary>
    void Add(WorksheetEvent worksheetEvent);

    /// <summary>
    /// Registers any number of new worksheet events
    /// </summary>
    void AddRange(IEnumerable<WorksheetEvent> worksheetEvents);
    /// <summary>
    /// Records a formula edit on one cell, with the formula text before and after the change. It is
    /// declared beside the event-based adds, so formula changes are recorded through this call and
    /// not as a generic worksheet event.
    /// </summary>
    void AddFormula(CellRef cell, string original, string modified);
}
#endregion
