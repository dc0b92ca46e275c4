using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.Docx.Format.Styles;

/// <summary>
/// Properties are filled only in constructors and never changed later; With returns a new instance.
/// </summary>
[PublicAPI, MustBeThreadSafe]
public sealed class StyleDefinition
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(StyleDefinition));

    public string? StyleId { get; }
    public StyleDefinitionType Type { get; }
    public bool IsDefault { get; }
    public bool IsCustom { get; }
    public RunProperties? RunProperties { get; }
    public ParagraphProperties? ParagraphProperties { get; }

    /// <summary>
    /// This collection requires ordering per Word specification. Default started kept in a dictionary,
    /// which - in .NET at least - is not a sorted by a key collection.
    /// </summary>
    private static readonly Ordering Ordering = new()
    {
        typeof(Name),
        typeof(Aliases),
        typeof(BasedOn),
        typeof(Next),
        typeof(Link),
        typeof(AutoRedefine),
        typeof(Hidden),
        typeof(UiPriority),
        typeof(SemiHidden),
        typeof(UnhideWhenUsed),
        typeof(QFormat),
        typeof(Locked),
        typeof(Personal),
        typeof(PersonalCompose),
        typeof(PersonalReply),
        typeof(Rsid)
    };

    /// <summary>
    /// Keyed by schema position so enumerating Properties yields elements in the order Word
    /// requires.
    /// </summary>
    private readonly SortedDictionary<int, StyleProperty> _properties = new();

    #region Object lifecycle

    private StyleDefinition(IReadOnlyXElement style)
    {
        Assert.That(style.Name == XNames.W.style, $"{nameof(style)}.{nameof(style.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.style)}");

        // StyleId may be null when the attribute is absent.
        StyleId = style.Attribute(XNames.W.styleId)?.Value;

        IsDefault = Conversions.StOnOffToBool(style.Attribute(XNames.W.@default));
        IsCustom = Conversions.StOnOffToBool(style.Attribute(XNames.W.customStyle));

        // A missing type attribute means a paragraph style; any other unlisted value stops parsing
        // with an exception.
        Type = style.Attribute(XNames.W.type)?.Value switch
        {
            "character" => StyleDefinitionType.Character,
            "paragraph" => StyleDefinitionType.Paragraph,
            "table" => StyleDefinitionType.Table,
            "numbering" => StyleDefinitionType.Numbering,
            null => StyleDefinitionType.Paragraph,
            _ => throw new ArgumentOutOfRangeException(null, null, "unhandled style definition type")
        };

        foreach (var e in style.Elements())
        {
            if (StylePropertyFactory.TryCreate(e, out var property))
            {
                // Recognised properties that are not style-level elements are logged and skipped
                // rather than stored.
                if (Ordering.Contains(property))
                {
                    var index = Ordering.Of(property);
                    _properties[index] = property;
                }
                else
                {
                    Logger.Warn($"Unhandled style property type: {property.XName}");
                }
            }
            else if (e.Name == XNames.W.rPr)
            {
                // A second rPr in the same style replaces the first.
                RunProperties = Format.Styles.RunProperties.From(e);
            }
            else if (e.Name is var name &&
                (name == XNames.W.tblPr || name == XNames.W.tblStylePr || name == XNames.W.tcPr || name == XNames.W.trPr))
            {
                // ignore because it's for table formatting
            }
            else if (e.Name == XNames.W.pPr)
            {
                ParagraphProperties = Format.Styles.ParagraphProperties.From(e);
            }
            else
            {
                // Any element not handled above aborts loading the whole style rather than being
                // skipped.
                throw new InvalidOperationException($"style contains unexpected element: {e.Name}");
            }
        }
    }

    /// <summary>
    /// This private constructor allows us to construct a new instance based on the provided values, without requiring another object.
    /// E.g., computing the effective document style.
    /// </summary>
    private StyleDefinition(StyleDefinition other, RunProperties? runProperties, ParagraphProperties? paragraphProperties)
    {
        // The property map is copied so the new instance and the source never share a mutable
        // dictionary.
        _properties = other._properties.ToSortedDictionary();
        StyleId = other.StyleId;
        Type = other.Type;
        IsDefault = other.IsDefault;
        IsCustom = other.IsCustom;
        // A null argument keeps the source value, so With cannot be used to clear run or paragraph
        // properties.
        RunProperties = runProperties ?? other.RunProperties;
        ParagraphProperties = paragraphProperties ?? other.ParagraphProperties;
    }

    public static StyleDefinition From(IReadOnlyXElement style)
    {
        return new StyleDefinition(style);
    }

    #endregion

    public IEnumerable<StyleProperty> Properties => _properties.Values;

    /// <summary>
    /// Throws KeyNotFoundException if the <typeparamref name="T" /> isn't set in the
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public T Get<T>() where T : StyleProperty
    {
        var index = Ordering.Of<T>();
        // Throws KeyNotFoundException when T is absent, and the cast fails if the stored property
        // is of another type at that position.
        return (T)_properties[index];
    }

    /// <summary>
    /// Returns <c>null</c> If the <typeparamref name="T" /> is not set in the <see cref="RunProperties" />.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public T? GetValueOrDefault<T>() where T : StyleProperty
    {
        var index = Ordering.Of<T>();
        // Returns null both when nothing is stored and when the stored value is not a T.
        return _properties.ValueOrDefault(index) as T;
    }

    /// <summary>
    /// Returns <c>true</c> and sets <paramref name="styleProperty" /> if the <typeparamref name="T" />
    /// is set in this run properties collection, or returns <c>false</c>.
    /// </summary>
    public bool TryGet<T>(out T? styleProperty)
        where T : StyleProperty
    {
        var index = Ordering.Of<T>();
        if (_properties.TryGetValue(index, out var value))
        {
            styleProperty = (T)value;
            return true;
        }

        styleProperty = default;
        return false;
    }

    public StyleDefinition With(ParagraphProperties paragraphProperties)
    {
        return new StyleDefinition(this, null, paragraphProperties);
    }

    public StyleDefinition With(RunProperties runProperties)
    {
        return new StyleDefinition(this, runProperties, null);
    }
}
