using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Xml;
using static System.Array;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Container for WordprocessingML runs, including its own run properties.
/// </summary>
/// <remarks>
/// See: http://webapp.docx4java.org/OnlineDemo/ecma376/WordML/r.html
/// </remarks>
public abstract class StyledDocxRunContent<T>: RevisableDocxContent<T>, IStyledRevisableContent, IStyledRunContent, IStyledMathRunContent, ICustomRevisable
    where T: DocxContent, IStyledMathRunContent, IRevisable, IStyledRunContent
{
    /// <summary>
    /// Starts with empty run properties and no run ids, so GetStyledRun can read Style and RunIds
    /// without null checks.
    /// </summary>
    protected StyledDocxRunContent()
    {
        Style = new Style<RunProperties> { Properties = RunProperties.Empty };
        RunIds = Empty<string>();
    }

    /// <summary>
    /// Copy constructor for implementations of <see cref="DocxContent.Clone"/>.
    /// </summary>
    protected StyledDocxRunContent(StyledDocxRunContent<T> other)
        : base(other)
    {
        Style = new Style<RunProperties> { Properties = RunProperties.Empty };
        RunIds = Empty<string>();
        // Each value is taken over as is from the source; nothing here deep-copies it.
        Style = other.Style;
        MathStyle = other.MathStyle;
        CustomRevision = other.CustomRevision;
        RedlineHidden = other.RedlineHidden;
        RunIds = other.RunIds;
    }

    /// <summary>
    /// Text run properties (as found in a "r" element).
    /// </summary>
    public Style<RunProperties> Style { get; set; }

    /// <summary>
    /// Indicates the run was part of redline content that was hidden (removed).
    /// </summary>
    public bool RedlineHidden { get; set; }

    /// <summary>
    /// One or more identifiers indicating the ranges the run contributed to.
    /// </summary>
    public IReadOnlyList<string> RunIds { get; set; }

    /// <summary>
    /// Explicit interface form that forwards to SetStyle, so callers holding the interface still
    /// get the run back for chaining.
    /// </summary>
    IStyledRunContent IStyledRunContent.SetStyle(Style<RunProperties> style)
        => SetStyle(style);

    /// <summary>
    /// Sets the style for this run.
    /// </summary>
    /// <returns>This run object.</returns>
    public T SetStyle(Style<RunProperties> style)
    {
        // A null style falls back to empty run properties, which keeps Style non-null for
        // GetStyledRun.
        Style = style ?? new Style<RunProperties> { Properties = RunProperties.Empty };
        // The cast goes through object because this cannot be converted to T directly. It only
        // succeeds when the subclass passes itself as T.
        return (T)(object)this;
    }

    /// <summary>
    /// Creates and returns an xml element reflecting the content of this
    /// document model instance.
    /// </summary>
    protected XElement GetStyledRun()
    {
        // XElement ignores null content, so a missing custom revision or math style adds nothing
        // to the element.
        var run = new XElement(
            XNames.W.r, 
            DR.customRevision.ToAttributeIfNotNull(CustomRevision),
            MathStyle?.ToXElement(null));
        // Empty run properties are left out, so a plain run writes no properties element.
        if (!Style.IsEmpty)
        {
            run.Add(Style.ToXElement(null));
        }

        // The hidden flag is written only when set. A missing attribute stands for false.
        if (RedlineHidden)
        {
            run.Add(new XAttribute(DR.hiddenText, "1"));
        }

        // Run ids are added after the properties and the hidden flag.
        RunProvenance.Write(run, RunIds);

        return run;
    }
    
    /// <summary>
    /// Run properties relating specifically to math (as found in an "rPr" element within "oMath").
    /// </summary>
    public MathElementProperties? MathStyle { get; set; }

    /// <summary>
    /// Explicit interface form that forwards to SetMathStyle for chaining through the interface.
    /// </summary>
    IStyledMathRunContent IStyledMathRunContent.SetMathStyle(MathElementProperties? style)
        => SetMathStyle(style);

    /// <summary>
    /// Sets the style for this run.
    /// </summary>
    /// <returns>This run object.</returns>
    public T SetMathStyle(MathElementProperties? style)
    {
        // Null is kept as is here, unlike SetStyle. It means no math properties are written.
        MathStyle = style;
        return (T)(object)this;
    }

    public CustomRevision? CustomRevision { get; set; }

    /// <summary>
    /// Returns the base content type rather than T, unlike the style setters.
    /// </summary>
    public DocxContent SetCustomRevision(CustomRevision? tag)
    {
        CustomRevision = tag;
        return this;
    }
}
