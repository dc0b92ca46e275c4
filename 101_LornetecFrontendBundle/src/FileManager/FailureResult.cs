/*
 * Holds a failed file-manager outcome as a numeric code and message; the constructor never sets
 * Kind, so it keeps its default until assigned.
 */
using Lornetec.FileManager;

namespace Lornetec.FrontendBundle.FileManager
{
    public class FailureResult : IFailureResult, IFileManagerResult
    {
        public double Code { get; set; }
        public EFailureResultKind Kind { get; set; }
        public string Message { get; set; }

        public FailureResult(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
