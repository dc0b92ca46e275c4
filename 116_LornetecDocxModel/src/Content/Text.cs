/*
 * Represents a run of plain text and renders it as a styled w:r, splitting the string so that
 * characters listed in TextParser.CharacterMap become their own empty elements while other
 * characters are grouped into text elements. The run is then wrapped according to the revision,
 * and deleted text uses w:delText instead of w:t.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Xml;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Model.Content;

public class Text : StyledDocxRunContent<Text>
{
    private readonly string value;

    public string Value
    {
        get => value;
    }

    /// <summary>
    /// Reuses the template's inherited state through the protected copy constructor and replaces
    /// only the string.
    /// </summary>
    public static Text CreateFromTemplate (Text template, string value)
    {
        return new Text (template, value);
    }
    
    public Text(string value)
    {
        this.value = value;
    }
    
    /**
     * Copies all properties from the <code>other</code>.
     */
    protected Text(Text other) : base(other)
    {
        this.value = other.Value;
    }

    protected Text(Text other, string value) : base(other)
    {
        this.value = value;
    }

    public override DocxContent Clone()
    {
        return new Text(this);
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        return ToXElementInner(part).Wrap(Revision);
    }
    
    private IEnumerable<XElement> ToXElementInner(IModelPartContext part)
    {
        var element = (Revision is Revision.Delete) ? XNames.W.delText : XNames.W.t;
        var run = GetStyledRun();
        var buffer = new StringBuilder();

        // Unmapped characters build up in the buffer; a mapped character first flushes it, so text
        // and special elements keep their source order. With M a mapped character, "aMb" yields
        // t("a"), M's element, t("b"), and "MM" yields just two elements with no empty text
        // element.
        foreach (var ch in Value)
        {
            if (!TextParser.CharacterMap.TryGetValue (ch, out var elementName))
            {
                buffer.Append(ch);
                continue;
            }
            
            if (buffer.Length != 0)
            {
                var text = buffer.ToString ();
                run.Add (
                    new XElement (
                        element, 
                        XNames.XML.PreserveWhitespaceAttr(text), 
                        text
                    )
                );
                buffer.Clear ();
            }
                
            run.Add(new XElement (elementName));
        }
            
        // Flushes the text after the last mapped character; an empty Value yields a run with no
        // text child.
        if (buffer.Length != 0)
        {
            var text = buffer.ToString ();
            
            run.Add (
                new XElement (
                    element, 
                    XNames.XML.PreserveWhitespaceAttr(text), 
                    text
                )
            );
            
            buffer.Clear ();
        }
        
        yield return run;
    }

    public override string ToString () => Value;
}
