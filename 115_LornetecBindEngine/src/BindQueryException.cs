namespace Lornetec.Bind.Engine;

/// <summary>
/// Exception carrying a user-facing error key plus optional parameters.
/// </summary>
public sealed class BindQueryException : Exception
{
  /// <summary>
  /// The key also becomes the exception message, so it still shows up where Parameters are not
  /// logged.
  /// </summary>
  public BindQueryException(string key, IReadOnlyDictionary<string, object>? parameters = null) : base(key)
  {
    Key = key;
    Parameters = parameters;
  }

  public string Key { get; }
  public IReadOnlyDictionary<string, object>? Parameters { get; }
}
