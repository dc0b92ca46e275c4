/*
 * Appends an English suffix to the number. The value index % 100 keeps the teens on "th", so 22
 * gives "22nd" and 112 gives "112th".
 */
namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class OrdinalOrdinal : Ordinal
{
    public OrdinalOrdinal() : base(OrdinalFormat.Ordinal) { }

    public override string? At(int index)
    {
        int ones = index % 10;
        int tens = index % 100;
        string term;
        if (ones == 1 && tens != 11)
        {
            term = $"{index}st";
        }
        else if (ones == 2 && tens != 12)
        {
            term = $"{index}nd";
        }
        else if (ones == 3 && tens != 13)
        {
            term = $"{index}rd";
        }
        else
        {
            term = $"{index}th";
        }

        return term;
    }
}
