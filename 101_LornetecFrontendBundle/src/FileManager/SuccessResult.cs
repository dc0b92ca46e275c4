/*
 * Wraps a successful file-manager outcome around any value object; Kind keeps its default unless a
 * caller assigns it afterwards.
 */
using Lornetec.FileManager;

namespace Lornetec.FrontendBundle.FileManager
{
    public class SuccessResult : ISuccessResult, IFileManagerResult
    {
        public ESuccessResultKind Kind { get; set; }

        public object Value { get; set; }

        public SuccessResult(object value)
        {
            Value = value;
        }
    }
}
