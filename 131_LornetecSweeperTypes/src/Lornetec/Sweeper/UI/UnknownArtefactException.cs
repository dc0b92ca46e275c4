using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI;

/// <summary>Raised when an API request references a handle this sweep session doesn't know.</summary>
public sealed class UnknownArtefactException : Exception
{
  /// <summary>The offending artefact handle.</summary>
  public ArtefactHandle Handle { get; }

  public UnknownArtefactException(ArtefactHandle handle)
    : base($"Unknown artefact handle: {handle}")
  {
    Handle = handle;
  }
}
