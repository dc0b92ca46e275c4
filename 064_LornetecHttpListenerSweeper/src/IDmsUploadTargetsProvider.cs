/*
 * Declares one method returning a read-only list of enabled target strings.
 */
using System.Collections.Generic;

namespace Lornetec.HttpListener.Sweeper
{
    public interface IDmsUploadTargetsProvider
    {
        IReadOnlyList<string> GetEnabledTargets();
    }
}
