using System;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// An export to iManage failed; the message is the service's own.
/// </summary>
public class OutputExportException : Exception
{
    public OutputExportException(string message)
        : base(message)
    {
    }
}
