namespace Lornetec.Office.Word;

/// <summary>
///     Configures the instance behavior of the Word interop.
/// </summary>
public enum WordInteropInstancePolicy
{
    /// <summary>
    ///     When started, a separate instance of Microsoft Word will be created and run on an exclusive STA thread.
    ///     Operations will be ran concurrently in this mode.
    /// </summary>
    MultipleInstance,

    /// <summary>
    ///     When started, the app will re-use an existing instance of Microsoft Word if one is found. If no instance is
    ///     found, then one is created and reused by all other instances of SDK. Operations will be ran sequentially in this
    ///     mode.
    /// </summary>
    SingleInstance
}
