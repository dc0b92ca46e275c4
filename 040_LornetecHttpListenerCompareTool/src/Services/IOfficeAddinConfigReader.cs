/*
 * Declares a one-method contract whose implementations return a single true-or-false answer.
 */
namespace Lornetec.HttpListener.CompareTool.Services
{
    public interface IOfficeAddinConfigReader
    {
        bool IsCompareOpenHidden();
    }
}
