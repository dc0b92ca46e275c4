using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using static System.Array;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Container for WordprocessingML runs, including its own run properties.
/// </summary>
/// <remarks>
/// See: http://webapp.docx4java.org/OnlineDemo/ecma376/WordML/r.html
/// </remarks>
public abstract class StyledDocxRunContentContainer<T>: RevisableDocxContentContainer<T>, IStyledRunContent
    where T: DocxContentContainer, IRevisable, IStyledRunContent
{
    /// <summary>
    /// Starts with empty run properties and no run ids, so GetStyledRun needs no null checks.
    /// </summary>
    protected StyledDocxRunContentContainer()
    {
        Style = new Style<RunProperties> { Properties = RunProperties.Empty };
        RunIds = Empty<string>();
    }

    /// <summary>
    /// Copy constructor for implementations of <see cref="DocxContent.Clone"/>.
    /// </summary>
    protected StyledDocxRunContentContainer(StyledDocxRunContentContainer<T> other)
        : base(other)
    {
        Style = new Style<RunProperties> { Properties = RunProperties.Empty };
        RunIds = Empty<string>();
        // Style, hidden flag and run ids are taken over from the source as is. This container has
        // no math style or custom revision to copy.
        Style = other.Style;
        RedlineHidden = other.RedlineHidden;
        RunIds = other.RunIds;
    }

    /// <summary>
    /// Text run properties (as found in a "r" element).
    /// </summary>
    public Style<RunProperties> Style { get; set; }

    /// <summary>
    /// One or more identifiers indicating the ranges the run contributed to.
    /// </summary>
    public IReadOnlyList<string> RunIds { get; set; }

    /// <summary>
    /// Explicit interface form that forwards to SetStyle, so interface callers can chain.
    /// </summary>
    IStyledRunContent IStyledRunContent.SetStyle(Style<RunProperties> style)
        => SetStyle(style);

    /// <summary>
    /// Sets the style for this run.
    /// </summary>
    /// <returns>This run object.</returns>
    public T SetStyle(Style<RunProperties> style)
    {
        // A null style becomes empty run properties, so Style never holds null after this call.
        Style = style ?? new Style<RunProperties> { Properties = RunProperties.Empty };
        // The cast only succeeds when the subclass passes itself as T.
        return (T)(object)this;
    }

    /// <summary>
    /// Indicates the run was part of redline content that was hidden (removed).
    /// </summary>
    public bool RedlineHidden { get; set; }

    /// <summary>
    /// Creates and returns an xml element reflecting the content of this
    /// document model instance.
    /// </summary>
    protected XElement GetStyledRun()
    {
        // Unlike the single run, this element carries no custom revision or math properties.
        var run = new XElement(XNames.W.r);
        // Properties are written only when non-empty.
        if (!Style.IsEmpty)
        {
            run.Add(Style.ToXElement(null));
        }

        // The hidden attribute is added only when true.
        if (RedlineHidden)
        {
            run.Add(new XAttribute(DR.hiddenText, "1"));
        }

        // Run ids are written last.
        RunProvenance.Write(run, RunIds);

        return run;
    }
}
