using Lornetec.Bind.Engine.Matter;

namespace Lornetec.Bind.Engine.Bridge;

/// <summary>Which matter is open right now — null when none is.</summary>
public interface IMatterSessionResolver
{
    /// <summary>
    /// Check for null before use; between matters there is no session.
    /// </summary>
    IMatterSession? Current { get; }
}
