/*
 * Picks a wrapper type for a form field dictionary, maps field-type names to enum values, and
 * holds file specification dictionaries. IsTerminal judges each kid with IsMerged and IsWidget, so
 * how a field is classed depends on what its kids are.
 */
using System.Linq;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.PDF.Qpdf.Models;

public static class QPdfFieldDictFactory
{
    // A widget wins (merged field and annotation), then terminal (no /Kids, empty /Kids, or
    // all kids are plain widgets), else non-terminal container.
    public static IQPdfFieldDict FromHandle(QPdfDict field)
    {
        if (IsWidget(field))
            return new QPdfMergedFieldAndAnnotDict(field);

        if (IsTerminal(field))
            return new QPdfTerminalFieldDict(field);

        return new QPdfNonTerminalFieldDict(field);
    }

    private static bool IsWidget(QPdfDict c)
    {
        return c.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget";
    }

    private static bool IsMerged(QPdfDict c)
    {
        // A kid with a /T entry carries its own field name.
        return c.HasKey("/T");
    }

    private static bool IsTerminal(QPdfDict c)
    {
        if (!c.TryGetValue<QPdfArray>("/Kids", out var kids) || kids.Length == 0)
            return true;

        // A kid that is not a dict, has a /T, or lacks a /Widget subtype makes the parent a
        // non-terminal container.
        return kids.Items.All(k => k is QPdfDict d && !IsMerged(d) && IsWidget(d));
    }
}

internal static class QPdfFieldTypeExtensions
{
    public static QPdfFieldType AsFieldType(this QPdfName fieldType)
    {
        // Any other name, such as "/Foo", throws InvalidCaseException with that raw name.
        return fieldType.Value switch
               {
                   "/Btn" => QPdfFieldType.Button,
                   "/Tx" => QPdfFieldType.Text,
                   "/Ch" => QPdfFieldType.Choice,
                   "/Sig" => QPdfFieldType.Signature,
                   _ => throw new InvalidCaseException(fieldType.Value),
               };
    }
}

public sealed class QPdfFileSpec
{
    internal QPdfDict Dict { get; }

    internal QPdfFileSpec(QPdfDict dict)
    {
        Dict = dict;
    }
}
