using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>Something to search for. Caller provides these; the pipeline doesn't generate them.</summary>
/// <remarks>
/// Two variants share an <c>Id</c> namespace within a request. <c>Id</c> should be content-stable.
/// </remarks>
public abstract record Criterion(string Id, Origin Origin)
{
  /// <summary>Literal-text criterion.</summary>
  /// <param name="Id">Caller-supplied; content-stable.</param>
  /// <param name="Origin">Document side.</param>
  /// <param name="Text">Text to match.</param>
  public sealed record Term(string Id, Origin Origin, string Text) : Criterion(Id, Origin)
  {
    /// <summary>Optional <c>(idPrefix, key)</c> pair for the renderer's filter UI.</summary>
    public NameGroupRef? Group { get; init; }
  }

  /// <summary>Regex criterion.</summary>
  public sealed record Pattern(string Id, Origin Origin, string Regex, PatternCheck Check) : Criterion(Id, Origin);
}
