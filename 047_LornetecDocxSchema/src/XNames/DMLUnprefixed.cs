/*
 * Holds shared XName constants for names used without a namespace. Each is built from a bare local
 * string with nothing joined to it, so callers reuse one value instead of repeating literals.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

public class DMLUnprefixed
{
    public static readonly XName val = "val";
    public static readonly XName name = "name";
    public static readonly XName descr = "descr";
    public static readonly XName title = "title";
    public static readonly XName r = "r";
    public static readonly XName g = "g";
    public static readonly XName b = "b";
    public static readonly XName hue = "hue";
    public static readonly XName sat = "sat";
    public static readonly XName lum = "lum";
    public static readonly XName lastClr = "lastClr";
}
