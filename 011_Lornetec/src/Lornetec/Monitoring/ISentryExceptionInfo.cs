/*
 * Lets an implementing type flag itself as a warning.
 */
namespace Lornetec.Monitoring
{
    public interface ISentryExceptionInfo
    {
        bool IsWarning { get; }
    }
}
