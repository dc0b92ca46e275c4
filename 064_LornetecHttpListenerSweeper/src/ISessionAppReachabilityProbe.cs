/*
 * Declares a yes-or-no check made against the current HTTP request context.
 */
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Sweeper
{
    public interface ISessionAppReachabilityProbe
    {
        bool IsCallerSessionAppReachable(HttpContext context);
    }
}
