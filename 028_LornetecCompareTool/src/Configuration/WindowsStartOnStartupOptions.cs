/*
 * Choices for starting with Windows: not starting, starting, or starting silently.
 */
namespace Lornetec.CompareTool.Configuration;

public enum WindowsStartOnStartupOptions
{
    NotStart,
    Start,
    Silent
}
