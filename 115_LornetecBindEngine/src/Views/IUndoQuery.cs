namespace Lornetec.Bind.Engine.Views;

public interface IUndoQuery
{
    /// <summary>
    /// Both checks take only an id, so answers reflect the log at call time.
    /// </summary>
    bool CanUndo(string operationId);
    bool CanRedo(string operationId);
    /// <summary>The pieces an operation created.</summary>
    IReadOnlyList<string> Created(string operationId);
}
