/*
 * Abstract base for a single style property identified by its XML name; each subtype renders
 * itself as an XElement and merges with another property.
 */
namespace Lornetec.Docx.Model.Styles.Properties;

using System.Text;
using Lornetec.Xml;

public abstract record StyleProperty(XName XName)
{
    public abstract XElement ToXElement();

    internal abstract StyleProperty Merge(StyleProperty other);

    /// <summary>
    /// Prints only XName. The stack check throws rather than overflowing on deeply nested printing.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers
            .EnsureSufficientExecutionStack();
        builder.Append("XName = ");
        builder.Append(this.XName);
        return true;
    }
}
