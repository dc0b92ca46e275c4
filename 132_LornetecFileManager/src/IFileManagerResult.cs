namespace Lornetec.FileManager
{
    /// <summary>
    /// Common type of the answers a file provider sends back to the front end: either a
    /// <see cref="SuccessResult"/> or a <see cref="FailureResult"/>.
    /// </summary>
    public interface IFileManagerResult
    {
    }
}
