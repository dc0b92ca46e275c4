namespace Lornetec.Bind.Conversion;

public static partial class OfficePdf
{
    /// <summary>
    /// Runs one library step on the input. A wrong or missing password becomes a "needsPassword"
    /// <see cref="ConvertException"/>; any other failure of the document itself becomes "corrupt".
    /// Cancellation, out-of-memory, an Aspose.Cells interruption (handled by the caller), existing
    /// ConvertExceptions and environment faults propagate unchanged.
    /// </summary>
    private static T Guard<T>(Func<T> step)
    {
        try
        {
            return step();
        }
        catch (Exception e) when (e is global::Aspose.Words.IncorrectPasswordException
                                      or global::Aspose.Slides.InvalidPasswordException
                                      or global::Aspose.Cells.CellsException { Code: global::Aspose.Cells.ExceptionType.IncorrectPassword })
        {
            throw new ConvertException("needsPassword", e.Message, e);
        }
        catch (Exception e) when (e is not (OperationCanceledException or OutOfMemoryException or ConvertException)
                                  && e is not global::Aspose.Cells.CellsException { Code: global::Aspose.Cells.ExceptionType.Interrupted }
                                  && !ConvertException.IsEnvironmentFault(e))
        {
            throw new ConvertException("corrupt", $"{e.GetType().Name}: {e.Message}", e);
        }
    }
}
