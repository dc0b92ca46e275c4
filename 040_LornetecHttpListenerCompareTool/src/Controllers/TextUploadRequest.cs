/*
 * Holds uploaded text content, empty by default, with an optional file name.
 */
namespace Lornetec.HttpListener.CompareTool.Controllers
{
    public class TextUploadRequest
    {
        public string Content { get; set; } = "";
        public string? FileName { get; set; }
    }
}
