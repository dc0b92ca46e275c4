using Lornetec.CompareRunner.Messages;
using Lornetec.Office.Word;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
///  Recognises errors caused by Word not being installed: the original exception type name of
///  a <see cref="WordNotInstalledException"/> survives inside <see cref="RemoteException.OriginalTypeName"/>.
/// </summary>
public static class MissingWordDetection
{
    /// <summary>
    /// The comparison is by full type name because the exception arrives as a RemoteException, not
    /// as a WordNotInstalledException instance.
    /// </summary>
    private static readonly string WordNotInstalledTypeName = typeof(WordNotInstalledException).FullName!;

    /// <summary>
    ///  Walks the exception chain looking for a <see cref="RemoteException"/> whose
    ///  <see cref="RemoteException.OriginalTypeName"/> matches <see cref="WordNotInstalledException"/>.
    /// </summary>
    public static bool IsCausedByMissingWord(Exception? exception)
    {
        // A null exception returns false; only InnerException is followed, so exceptions inside an
        // AggregateException's other inner exceptions are not checked.
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is RemoteException re && re.OriginalTypeName == WordNotInstalledTypeName)
            {
                return true;
            }
        }

        return false;
    }
}
