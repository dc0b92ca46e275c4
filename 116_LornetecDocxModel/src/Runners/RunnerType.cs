using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Model.Runners;

/// <summary>
/// Represents a page header / footer type.
/// </summary>
/// <seealso cref="Runners.HeaderParts"/>
/// <seealso cref="Runners.FooterParts"/>
/// <seealso cref="DocumentOptions.FirstPage"/>
/// <seealso cref="DocumentOptions.OddAndEvenPages"/>
public sealed class RunnerType : StringEnumeration
{
    /// <summary>
    /// The names match the header and footer reference type values used in the document markup, so
    /// they must not be changed.
    /// </summary>
    public static readonly RunnerType Default = new("default");
    public static readonly RunnerType Even = new("even");
    public static readonly RunnerType First = new("first");

    private RunnerType(string name) : base(name)
    {
    }

    /// <summary>
    /// The w:type value of a header or footer reference, as callers write it into the markup.
    /// </summary>
    public static explicit operator string(RunnerType type) => type.Name;
}
