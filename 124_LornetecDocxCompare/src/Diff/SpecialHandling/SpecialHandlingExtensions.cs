/*
 * Maps each special-treatment tag to the factory that turns an atom into a difference atom, with
 * one extension method for the deleted side and one for the inserted side. A caller picks the
 * factory for a tag and then applies it to each atom. Any tag not listed in a switch throws
 * InvalidCaseException rather than falling back to a default factory.
 */
using Lornetec.Collections;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling
{
    internal static class SpecialHandlingExtensions
    {
        /// <summary>
        /// Deletions split by tag: None goes to FromDelete; Bookmark, CommentRef, SdtMarkers and
        /// IgnoredAffixDelete go to FromDeleteAsMatched; the other listed tags go to
        /// FromDeleteAsNull.
        /// </summary>
        public static Func<Atom.Atom, IDifferenceAtom> ToDeletionAtomFactory(this SpecialTreatment tag)
        {
            return tag switch
            {
                SpecialTreatment.None => DifferenceAtomFactory.FromDelete,
                SpecialTreatment.DefaultEncoded => DifferenceAtomFactory.FromDeleteAsNull,
                SpecialTreatment.Bookmark => DifferenceAtomFactory.FromDeleteAsMatched,
                SpecialTreatment.CommentRef => DifferenceAtomFactory.FromDeleteAsMatched,
                SpecialTreatment.AlternateContent => DifferenceAtomFactory.FromDeleteAsNull,
                SpecialTreatment.SdtMarkers => DifferenceAtomFactory.FromDeleteAsMatched,
                SpecialTreatment.SoftHyphen => DifferenceAtomFactory.FromDeleteAsNull,
                SpecialTreatment.IgnoredAffixEdit => DifferenceAtomFactory.FromDeleteAsNull,
                SpecialTreatment.QuotationMarkEdit => DifferenceAtomFactory.FromDeleteAsNull,
                SpecialTreatment.IgnoredAffixDelete => DifferenceAtomFactory.FromDeleteAsMatched,
                _ => throw new InvalidCaseException(tag)
            };
        }

        /// <summary>
        /// Every listed tag except None yields FromInsertAsMatched. IgnoredAffixDelete is not
        /// listed here, so passing it throws, unlike in the deletion mapping.
        /// </summary>
        public static Func<Atom.Atom, IDifferenceAtom> ToInsertionAtomFactory(this SpecialTreatment tag)
        {
            return tag switch
            {
                SpecialTreatment.None => DifferenceAtomFactory.FromInsert,
                SpecialTreatment.DefaultEncoded => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.Bookmark => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.CommentRef => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.AlternateContent => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.SdtMarkers => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.SoftHyphen => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.IgnoredAffixEdit => DifferenceAtomFactory.FromInsertAsMatched,
                SpecialTreatment.QuotationMarkEdit => DifferenceAtomFactory.FromInsertAsMatched,
                _ => throw new InvalidCaseException(tag)
            };
        }
    }
}
