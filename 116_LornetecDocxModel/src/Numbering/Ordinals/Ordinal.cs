/*
 * Base for numbering formats, where each subclass maps an integer index to its label through At
 * and GetGenerator steps through labels from a level's start.
 */
namespace Lornetec.Docx.Model.Numbering.Ordinals;

public abstract class Ordinal
{
    readonly OrdinalFormat format;

    public abstract string? At(int index);

    protected Ordinal(OrdinalFormat format)
    {
        this.format = format;
    }

    public OrdinalFormat Format => this.format;

    public OrdinalGenerator GetGenerator(NumberingLevel level)
    {
        return new OrdinalGenerator(this, level);
    }
}
