/*
 * A fixed set of Template objects named after XML resource files. Each is built once in a static
 * readonly field and exposed by a getter-only property. Building one only records the file name,
 * so a missing resource is not reported here. It surfaces later, when the template's stream is
 * first requested.
 */
namespace Lornetec.Docx.Format.Templates;

public static class DefaultTemplates
{
    /// <summary>
    /// Each getter hands back the same Template instance on every call rather than creating a new
    /// one.
    /// </summary>
    public static Template DefaultHeaderPart => _defaultHeaderPart;
    public static Template DefaultFooterPart => _defaultFooterPart;
    public static Template DefaultFootnotesPart => _defaultFootnotesPart;
    public static Template DefaultEndnotesPart => _defaultEndnotesPart;
    public static Template DefaultStylesPart => _defaultStylesPart;
    public static Template DefaultNumberingPart => _defaultNumberingPart;
    public static Template DefaultCommentsPart => _defaultCommentsPart;
    public static Template DefaultSettingsPart => _defaultSettingsPart;
    public static Template AbstractNum => _abstractNum;
    public static Template NumNumberValue => _numNumberValue;
    public static Template NumOutlineDefault => _numOutlineDefault;
    public static Template NumLegalDefault => _numLegalDefault;

    /// <summary>
    /// The strings are file names only; Template adds the resource prefix when it looks them up.
    /// </summary>
    private static readonly Template _defaultHeaderPart = new Template("header.xml");
    private static readonly Template _defaultFooterPart = new Template("footer.xml");
    private static readonly Template _defaultFootnotesPart = new Template("footnotes.xml");
    private static readonly Template _defaultEndnotesPart = new Template("endnotes.xml");
    private static readonly Template _defaultStylesPart = new Template("styles.xml");
    private static readonly Template _defaultNumberingPart = new Template("numbering.xml");
    private static readonly Template _defaultCommentsPart = new Template("comments.xml");
    private static readonly Template _defaultSettingsPart = new Template("settings.xml");
    private static readonly Template _abstractNum = new Template("abstractNum.xml");
    private static readonly Template _numNumberValue = new Template("num_NumberValue.xml");
    private static readonly Template _numOutlineDefault = new Template("num_OutlineDefault.xml");
    private static readonly Template _numLegalDefault = new Template("num_LegalDefault.xml");

}
