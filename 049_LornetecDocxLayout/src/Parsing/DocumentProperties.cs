/*
 * Collects a Word package's metadata into two case-insensitive lookups: one for properties from
 * the core, extended and custom property parts, and one for document variables from the settings
 * part. Read fills the properties in the order core, extended, custom, so a later source
 * overwrites an earlier entry whose name matches ignoring case. Each part loads through TryLoad,
 * so a part that throws one of the caught exception types adds nothing, and the read carries on.
 * When both lookups end up empty, Read returns the shared Empty instance without reading the
 * settings flag, so Empty reports false for UpdateFieldsOnOpen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The document-level values Word substitutes into header and footer fields — the core package and extended
/// properties (<c>TITLE</c>, <c>SUBJECT</c>, <c>AUTHOR</c>, …), the custom properties and document variables — and
/// whether the document asks Word to refresh its fields on opening.
/// </summary>
/// <remarks>
/// Absent or empty values are simply missing from the lookups; there is no strict mode that turns a cold cache into
/// an error.
/// </remarks>
internal sealed class DocumentProperties
{
    /// <summary>
    /// Uses the same OrdinalIgnoreCase comparer as Read, so lookups behave the same on Empty. It is
    /// shared by every empty read, and no member ever adds to these dictionaries.
    /// </summary>
    private static readonly DocumentProperties EmptyInstance = new DocumentProperties(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), updateFieldsOnOpen: false);
    private readonly IReadOnlyDictionary<string, string> _properties;
    private readonly IReadOnlyDictionary<string, string> _variables;
    private readonly bool _updateFieldsOnOpen;

    /// <summary>The reader's result when the package carries no metadata.</summary>
    public static DocumentProperties Empty
    {
        get
        {
            return EmptyInstance;
        }
    }

    /// <summary>
    /// Stores the caller's dictionaries without copying them; Read hands over dictionaries it no
    /// longer touches afterwards.
    /// </summary>
    private DocumentProperties(IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, string> variables, bool updateFieldsOnOpen)
    {
        _properties = properties;
        _variables = variables;
        _updateFieldsOnOpen = updateFieldsOnOpen;
    }

    /// <summary>
    /// Whether the document sets <c>w:updateFieldsOnOpen</c>. The flag means Word recalculates every field when it
    /// opens the document, so a cached result must not be trusted over the supplied values.
    /// </summary>
    public bool UpdateFieldsOnOpen
    {
        get
        {
            return _updateFieldsOnOpen;
        }
    }

    /// <summary>True when neither store holds any value.</summary>
    public bool IsEmpty
    {
        get
        {
            // Read never builds an instance with both stores empty, so this is true only for
            // Empty.
            return _properties.Count == 0 && _variables.Count == 0;
        }
    }

    /// <summary>The document property value, or <see langword="null"/>.</summary>
    public string Property(string name)
    {
        return Lookup(_properties, name);
    }

    /// <summary>The document variable value, or <see langword="null"/>.</summary>
    public string Variable(string name)
    {
        return Lookup(_variables, name);
    }

    /// <summary>
    /// Names match ignoring case, so Property("title") finds the stored "Title". A variable stored
    /// with an empty value comes back as "" rather than null, which keeps it distinct from an
    /// absent one.
    /// </summary>
    private static string Lookup(IReadOnlyDictionary<string, string> values, string name)
    {
        string value;
        if (!values.TryGetValue(name, out value))
        {
            return null;
        }
        return value;
    }

    /// <summary>Reads every metadata source the package carries.</summary>
    public static DocumentProperties Read(WordprocessingDocument document)
    {
        Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        ReadCoreProperties(document.CoreFilePropertiesPart, properties);
        ReadExtendedProperties(document.ExtendedFilePropertiesPart, properties);
        ReadCustomProperties(document.CustomFilePropertiesPart, properties);
        ReadDocumentVariables(document.MainDocumentPart, variables);
        // Skips reading the settings flag when no values were found, because the Empty instance is
        // returned instead.
        if (properties.Count != 0 || variables.Count != 0)
        {
            return new DocumentProperties(properties, variables, ReadUpdateFieldsOnOpen(document.MainDocumentPart));
        }
        return Empty;
    }

    private static bool ReadUpdateFieldsOnOpen(MainDocumentPart main)
    {
        DocumentFormat.OpenXml.Wordprocessing.UpdateFieldsOnOpen updateFields = main?.DocumentSettingsPart?.Settings?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.UpdateFieldsOnOpen>();
        if (updateFields != null)
        {
            // An updateFieldsOnOpen element whose value OnOff cannot resolve counts as on, so its
            // presence alone means true. Only a missing element gives false.
            return OoxmlToken.OnOff(updateFields.Val).GetValueOrDefault(true);
        }
        return false;
    }

    private static void ReadCoreProperties(CoreFilePropertiesPart part, Dictionary<string, string> properties)
    {
        System.Xml.Linq.XElement root = LoadCoreRoot(part);
        if (root == null)
        {
            return;
        }
        // Maps package element names to the names Word's fields use: dc:creator becomes Author,
        // dc:description becomes Comments and cp:lastModifiedBy becomes LastSavedBy.
        AddIfPresent(properties, "Title", ElementValue(root, DublinCoreNamespace + "title"));
        AddIfPresent(properties, "Subject", ElementValue(root, DublinCoreNamespace + "subject"));
        AddIfPresent(properties, "Author", ElementValue(root, DublinCoreNamespace + "creator"));
        AddIfPresent(properties, "Keywords", ElementValue(root, CorePropertiesNamespace + "keywords"));
        AddIfPresent(properties, "Comments", ElementValue(root, DublinCoreNamespace + "description"));
        AddIfPresent(properties, "Category", ElementValue(root, CorePropertiesNamespace + "category"));
        AddIfPresent(properties, "LastSavedBy", ElementValue(root, CorePropertiesNamespace + "lastModifiedBy"));
        AddIfPresent(properties, "RevisionNumber", ElementValue(root, CorePropertiesNamespace + "revision"));
        AddIfPresent(properties, "ContentStatus", ElementValue(root, CorePropertiesNamespace + "contentStatus"));
    }

    private static System.Xml.Linq.XElement LoadCoreRoot(CoreFilePropertiesPart part)
    {
        if (part != null)
        {
            // The stream is disposed inside the lambda before the root is returned. XDocument.Load
            // reads the whole stream first, so the returned element stays usable afterwards.
            return TryLoad<System.Xml.Linq.XElement>(() =>
            {
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    return System.Xml.Linq.XDocument.Load(stream).Root;
                }
            });
        }
        return null;
    }

    /// <summary>
    /// Only the four listed exception types are turned into null; any other exception still
    /// propagates to Read's caller. The class constraint is what allows null as the failure result.
    /// </summary>
    private static T TryLoad<T>(Func<T> load) where T : class
    {
        try
        {
            return load();
        }
        catch (Exception ex) when (ex is System.Xml.XmlException || ex is IOException || ex is System.IO.InvalidDataException || ex is InvalidOperationException)
        {
            return null;
        }
    }

    private static string ElementValue(System.Xml.Linq.XElement parent, System.Xml.Linq.XName name)
    {
        // Value joins all descendant text of the element. A missing element yields null, which
        // AddIfPresent then skips.
        return parent.Element(name)?.Value;
    }

    private static void ReadExtendedProperties(ExtendedFilePropertiesPart part, Dictionary<string, string> properties)
    {
        DocumentFormat.OpenXml.ExtendedProperties.Properties extended = TryLoad<DocumentFormat.OpenXml.ExtendedProperties.Properties>(() => part?.Properties);
        if (extended == null)
        {
            return;
        }
        // The extended Application element is stored under the name NameofApplication. A missing
        // element makes ?.Text null, so nothing is added for it.
        AddIfPresent(properties, "Company", ((DocumentFormat.OpenXml.OpenXmlLeafTextElement)extended.Company)?.Text);
        AddIfPresent(properties, "Manager", ((DocumentFormat.OpenXml.OpenXmlLeafTextElement)extended.Manager)?.Text);
        AddIfPresent(properties, "Template", ((DocumentFormat.OpenXml.OpenXmlLeafTextElement)extended.Template)?.Text);
        AddIfPresent(properties, "HyperlinkBase", ((DocumentFormat.OpenXml.OpenXmlLeafTextElement)extended.HyperlinkBase)?.Text);
        AddIfPresent(properties, "NameofApplication", ((DocumentFormat.OpenXml.OpenXmlLeafTextElement)extended.Application)?.Text);
    }

    private static void ReadCustomProperties(CustomFilePropertiesPart part, Dictionary<string, string> properties)
    {
        DocumentFormat.OpenXml.CustomProperties.Properties custom = TryLoad<DocumentFormat.OpenXml.CustomProperties.Properties>(() => part?.Properties);
        if (custom == null)
        {
            return;
        }
        // Custom properties are processed after core and extended ones. A custom text property
        // therefore replaces a built-in entry of the same name, even when its own text is empty,
        // because it is assigned directly rather than through AddIfPresent.
        foreach (DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty property in custom.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
        {
            string name = property.Name?.Value;
            if (name != null && name.Length > 0)
            {
                // The first child is the typed value element, such as vt:lpwstr. Its local name
                // decides whether the property holds text; every other value type is skipped.
                string valueType = property.FirstChild?.LocalName;
                if (valueType != null && TextVariantTypes.Contains(valueType))
                {
                    properties[name] = property.InnerText;
                }
            }
        }
    }

    private static void ReadDocumentVariables(MainDocumentPart main, Dictionary<string, string> variables)
    {
        DocumentFormat.OpenXml.Wordprocessing.DocumentVariables documentVariables = main?.DocumentSettingsPart?.Settings?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.DocumentVariables>();
        if (documentVariables == null)
        {
            return;
        }
        foreach (DocumentFormat.OpenXml.Wordprocessing.DocumentVariable variable in documentVariables.Elements<DocumentFormat.OpenXml.Wordprocessing.DocumentVariable>())
        {
            string name = variable.Name?.Value;
            if (name != null && name.Length > 0)
            {
                // A variable without a val attribute is stored as "". It still counts toward a
                // non-empty result, and Variable returns "" for it.
                variables[name] = variable.Val?.Value ?? string.Empty;
            }
        }
    }

    private static void AddIfPresent(Dictionary<string, string> properties, string name, string value)
    {
        // Null and empty values are never stored. An empty extended value therefore leaves an
        // earlier core entry of the same name in place.
        if (!string.IsNullOrEmpty(value))
        {
            properties[name] = value;
        }
    }

    private static readonly System.Xml.Linq.XNamespace CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
    private static readonly System.Xml.Linq.XNamespace DublinCoreNamespace = "http://purl.org/dc/elements/1.1/";
    /// <summary>
    /// The match is ordinal and case-sensitive, so only these exact lowercase local names count as
    /// text values.
    /// </summary>
    private static readonly HashSet<string> TextVariantTypes = new HashSet<string>(new[]
    {
        "lpwstr",
        "lpstr",
        "bstr"
    }, StringComparer.Ordinal);
}
