/*
 * Looks up a numbering level from a numbering id and a level index, both passed as strings.
 */
using Lornetec.Docx.Format.Numbering;

namespace Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment {
    internal interface ILevelProvider {
        NumberingLevel GetLevel(string numId, string ilvl);
    }
}
