/*
 * Read-only contract for a document's edit date, number, version, name, extension and type;
 * Custom1 and Custom2 return null unless an implementer supplies them.
 */
using System;

namespace Lornetec.Dms.Imanage.Models;

public interface IImanageDocumentInfo
{
    DateTime EditDate
    {
        get;
    }

    int DocumentNumber
    {
        get;
    }

    int Version
    {
        get;
    }

    string Name
    {
        get;
    }

    string Extension
    {
        get;
    }

    string Type
    {
        get;
    }

    public string Custom1 => null;

    public string Custom2 => null;
}
