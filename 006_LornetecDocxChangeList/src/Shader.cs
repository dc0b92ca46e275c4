using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using OMath = Lornetec.Docx.Model.Content.OMath;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.ChangeList;

/// <summary>
/// Marks tokenized content with a colour derived from its token id and records which ids were
/// marked, so rendered output can be traced back to tokens. Runs and paragraphs get a fill,
/// drawings get a border, and picts and objects get a background colour.
/// </summary>
internal sealed class Shader
{
    private readonly HashSet<TokenId> shadedTokenIds;

    private readonly TokenProvenance provenance;

    public Shader(TokenProvenance provenance)
    {
        shadedTokenIds = new HashSet<TokenId>();
        this.provenance = provenance;
    }

    /// <summary>
    /// Gets the set of token ids that represent actual content (and thus potential hits).
    /// </summary>
    public IReadOnlyCollection<TokenId> ShadedTokenIds => shadedTokenIds;

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="content"/> as its shade color.
    /// </summary>
    public T Shade<T>(T content, TokenId id)
        where T : class, IStyledRunContent
    {
        provenance.Runs(id, [content]);

        // Image-like content is coloured directly, because a shading fill would not show on it.
        // When that yields nothing, it falls back to run shading below.
        if (content is Pict or WObject or Drawing)
        {
            var shadedContent = content switch
            {
                Pict pict when pict is PictTextBoxContainer => null,
                Pict pict => pict.SetBackgroundColour(GetSwatchColour(id)) as T,
                WObject wObject => wObject.SetBackgroundColour(GetSwatchColour(id)) as T,
                Drawing drawing => Shade(drawing, id) as T,
                _ => null
            };

            if (shadedContent is T shaded)
            {
                return shaded;
            }
        }

        var shd = GetShd(id);
        var style = content.Style;

        // Highlight is removed because it would paint over the shading fill. The previous
        // properties of a tracked revision get the same fill, so the colour survives whichever
        // side of the revision is shown.
        content.Style = style with
        {
            Properties = style.Properties.With(shd).Without<Highlight>(),
            Revision = style.Revision is not null ? style.Revision with
            {
                PreviousProperties = style.Revision.PreviousProperties.With(shd)
            } : null,
        };
        return content;
    }

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="drawing"/> as its shade color.
    /// Currently an inline image is supported.
    /// </summary>
    /// <returns>shaded drawing</returns>
    public Drawing Shade(Drawing drawing, TokenId id)
    {
        // Provenance is only recorded when the drawing can report it, but the border is applied
        // either way.
        if (drawing is IRunProvenance runProvenance)
        {
            provenance.Runs(id, [runProvenance]);
        }
        return drawing.SetBorder(GetSwatchColour(id), null);
    }

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="cell"/> as a background colour in properties.
    /// </summary>
    public void Shade(TableCell cell, TokenId id)
    {
        var shd = GetShd(id);
        var style = cell.Style;

        cell.Style = style with
        {
            Properties = cell.Style.Properties.With(shd)
        };
    }

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="paragraph"/> as a background colour in
    /// its style properties.  Also records provenance from its bullets.
    /// </summary>
    public void Shade(Paragraph paragraph, TokenId id)
    {
        // Records the paragraph id so that its bullet or number can be traced to this token too.
        provenance.NumberingAnchor(id, paragraph.RevisionParaId);

        var shd = GetShd(id);
        var style = paragraph.Style;

        // A new style is built, which keeps the paragraph's properties and revision with the fill
        // added.
        paragraph.SetStyle(new Style<ParagraphProperties>
        {
            Properties = style.Properties.With(shd),
            Revision = style.Revision is not null ? style.Revision with
            {
                PreviousProperties = style.Revision.PreviousProperties.With(shd)
            } : null
        });
    }

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="field"/> as styles on children.
    /// </summary>
    public void Shade(ComplexField field, TokenId id)
    {
        // Provenance is taken from every styled run inside the field, including nested ones,
        // before the shading is applied as a default for its runs.
        provenance.Runs(id, field.Descendants<IStyledRunContent>());

        field.AddDefaultRunStylingProperty(GetShd(id));
    }

    /// <summary>
    /// Applies <paramref name="id"/> to <paramref name="math"/> as styles on children.
    /// </summary>
    public void Shade(OMath math, TokenId id)
    {
        var shd = GetShd(id);
        foreach (var child in math.Descendants<IStyledRunContent>())
        {
            child.Style = child.Style.WithProperty(shd);
        }
    }

    public void ShadeNumberings(DocxModel document, TokenId id)
    {
        BulletsAndNumberingsShader.ShadeBulletsAndNumberings(document, GetShd(id));
    }

    /// <summary>
    /// Every shading path goes through here or GetSwatchColour, which is what keeps ShadedTokenIds
    /// complete. Adding the same id twice is harmless because the set ignores duplicates.
    /// </summary>
    private Shd GetShd(TokenId id)
    {
        shadedTokenIds.Add(id);
        // A clear pattern with an automatic colour leaves only the fill visible, so the fill
        // colour alone carries the id.
        return new Shd(ShadingValue.Clear, null, null, null, null, null, null, null, null)
        {
            Color = "auto",
            Fill = id.ToFill(),
        };
    }

    /// <summary>
    /// Gets the colour used as a border on objects with an image/drawing to simulate a shade colour.
    /// Adds <paramref name="id"/> to <see cref="ShadedTokenIds"/>.
    /// </summary>
    private Color GetSwatchColour(TokenId id)
    {
        shadedTokenIds.Add(id);
        return id.ToColour();
    }
}
