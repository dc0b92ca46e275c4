/*
 * Records workbook and worksheet edits into registries. EventLog and WorksheetLog are thin
 * wrappers that turn each edit into a WorkbookEvent or WorksheetEvent and pass it to the registry
 * they were built with. EventRegistry keeps book events in a list and per-sheet registries keyed
 * by WorksheetId. NoOpEventRegistry discards everything, so recording can be disabled without
 * changing callers. With EventRegistry, every WorksheetLog obtained for the same sheet id writes
 * into one shared WorksheetEventRegistry.
 */
using Lornetec.Xlsx.ChangeList.Events;

namespace Lornetec.Xlsx.ChangeList
{
    public class WorksheetLog
    {
        /// <summary>
        /// The log stores nothing itself; all state lives in this registry, which it shares with
        /// the EventRegistry it came from.
        /// </summary>
        private readonly IWorksheetEventRegistry _registry;

        public WorksheetLog(IWorksheetEventRegistry registry)
        {
            _registry = registry;
        }

        public void Add(WorksheetEvent e)
        {
            _registry.Add(e);
        }

        public void Add(IEnumerable<WorksheetEvent> events)
        {
            _registry.AddRange(events);
        }

        public void InsertCol(int col)
        {
            // A single-column insertion becomes an InsertSpan over a one-column span; for example,
            // InsertCol(3) records InsertSpan(ColSpan(3)).
            Add(new WorksheetEvent.InsertSpan(new EditScope.ColSpan(col)));
        }

        public void InsertRow(int row)
        {
            Add(new WorksheetEvent.InsertSpan(new EditScope.RowSpan(row)));
        }

        public void DeleteCol(int col)
        {
            Add(new WorksheetEvent.DeleteSpan(new EditScope.ColSpan(col)));
        }

        public void DeleteRow(int row)
        {
            Add(new WorksheetEvent.DeleteSpan(new EditScope.RowSpan(row)));
        }

        public void ModifyData(EditScope.CellRef cell)
        {
            // The single cell is wrapped into a range, so data edits are always stored with a
            // range scope.
            Add(new WorksheetEvent.ModifyData(EditScope.CellRange(cell)));
        }

        public void RegisterFormula(EditScope.CellRef cell, string? original, string modified)
        {
            // Formula text goes to the registry's formula map rather than the event list.
            _registry.AddFormula(cell, original, modified);
        }

        public void ModifyFormula(EditScope.Range range)
        {
            Add(new WorksheetEvent.ModifyFormula(range));
        }
    }
    
    public class EventLog
    {
        private readonly IEventRegistry _registry;

        public EventLog(IEventRegistry registry)
        {
            _registry = registry;
        }

        public void Clear()
        {
            // Sheet registries are dropped too, so WorksheetLogs obtained before Clear keep
            // writing to registries the EventRegistry no longer reaches.
            _registry.Clear();
        }

        public void Add(WorkbookEvent e)
        {
            _registry.Add(e);
        }

        public void InsertSheet(WorksheetId id)
        {
            Add(new WorkbookEvent.InsertSheet(id));
        }

        public void DeleteSheet(WorksheetId id)
        {
            Add(new WorkbookEvent.DeleteSheet(id));
        }

        public void RenameSheet(WorksheetId id, string original, string modified)
        {
            Add(new WorkbookEvent.RenameSheet(id, original, modified));
        }

        public WorksheetLog GetSheetLog(WorksheetId sheetId)
        {
            var registry = _registry.GetWorksheetEventRegistry(sheetId);
            // Each call creates a new wrapper, but with EventRegistry all wrappers for one id
            // share the same underlying registry.
            return new WorksheetLog(registry!);
        }
    }

    public class WorksheetEventRegistry : IWorksheetEventRegistry
    {
        public List<WorksheetEvent> Events { get; init; } = new();
        
        /// <summary>
        /// There is one entry per cell, holding the original and modified formula text.
        /// </summary>
        public Dictionary<EditScope.CellRef, FormulaDetails> Formulas { get; init; } = new();

        public void Add(WorksheetEvent worksheetEvent)
        {
            Events.Add(worksheetEvent);
        }

        public void AddRange(IEnumerable<WorksheetEvent> worksheetEvents)
        {
            Events.AddRange(worksheetEvents);
        }

        public void AddFormula(EditScope.CellRef cell, string? original, string? modified)
        {
            // Dictionary.Add throws ArgumentException if the cell already has an entry, so a
            // cell's formula can be registered only once.
            Formulas.Add(cell, new FormulaDetails(original, modified));
        }
    }
    
    public class EventRegistry : IEventRegistry
    {
        public List<WorkbookEvent> BookEvents { get; init; } = new();

        public Dictionary<WorksheetId, WorksheetEventRegistry> SheetEvents { get; init; } = new();

        public void Add(WorkbookEvent workbookEvent)
        {
            BookEvents.Add(workbookEvent);
        }

        public IWorksheetEventRegistry? GetWorksheetEventRegistry(WorksheetId id)
        {
            // The sheet registry is created and stored on first request, so merely asking for a
            // sheet id leaves an empty entry in SheetEvents.
            if (!SheetEvents.TryGetValue(id, out var value)) {
                value = new WorksheetEventRegistry();
                SheetEvents[id] = value;
            }
            return value;
        }

        public void Clear()
        {
            BookEvents.Clear();
            SheetEvents.Clear();
        }
    }

    public class NoOpEventRegistry : IEventRegistry
    {
        /// <summary>
        /// The no-op sheet registry holds no state, so one instance serves every sheet id.
        /// </summary>
        private static readonly NoOpWorksheetEventRegistry NoOpSheet = new();
        public static readonly NoOpEventRegistry Instance = new();
        
        public void Add(WorkbookEvent workbookEvent)
        {
        }

        public IWorksheetEventRegistry GetWorksheetEventRegistry(WorksheetId id)
        {
            return NoOpSheet;
        }

        public void Clear()
        {
            
        }

        public class NoOpWorksheetEventRegistry : IWorksheetEventRegistry
        {
            public void Add(WorksheetEvent worksheetEvent)
            {
            }

            public void AddRange(IEnumerable<WorksheetEvent> worksheetEvents)
            {
            }

            public void AddFormula(EditScope.CellRef cell, string? original, string? modified)
            {
            }
        }
    }
}
