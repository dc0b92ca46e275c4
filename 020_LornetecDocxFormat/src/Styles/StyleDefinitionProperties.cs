using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Styles;

public class StyleDefinitionProperties : StyleProperty
{
}
