namespace Lornetec.Office.Word;

/// <summary>
///     Thrown when Word is not installed on the machine.
/// </summary>
public sealed class WordNotInstalledException : System.Exception
{
   public const string DefaultMessage = "Unable to locate Word for this comparison.";

   /// <summary>
   /// Always carries DefaultMessage; no other message can be supplied.
   /// </summary>
   public WordNotInstalledException() : base(DefaultMessage)
   {}
}
