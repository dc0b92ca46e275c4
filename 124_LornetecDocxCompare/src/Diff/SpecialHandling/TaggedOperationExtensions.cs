/*
 * Converts diff operations into their tagged string form, and reads the left or right text of any
 * tagged operation by switching on its concrete type.
 */
#region

using System.Diagnostics.CodeAnalysis;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

#endregion

namespace Lornetec.Docx.Compare.Diff.SpecialHandling
{
    internal static class TaggedOperationExtensions
    {
        public static string GetLeftText(this ITaggedOperation op)
        {
            // The left side is the text before the change: Equal gives its shared text, DelIns its
            // deleted text and Move its cut text; any other type throws InvalidCaseException.
            return op switch
            {
                TaggedEqual equal => equal.Text,
                TaggedDelIns delIns => delIns.Del,
                TaggedMove move => move.Cut,
                _ => throw new InvalidCaseException(op)
            };
        }

        public static string GetRightText(this ITaggedOperation op)
        {
            // Mirrors GetLeftText for the right side: Equal text belongs to both sides.
            return op switch
            {
                TaggedEqual equal => equal.Text,
                TaggedDelIns delIns => delIns.Ins,
                TaggedMove move => move.Paste,
                _ => throw new InvalidCaseException(op)
            };
        }

        /// <summary>
        ///     Performs the transformation from CDiff.Collections to Docx.Compare.Diff.
        /// </summary>
        public static ITaggedOperation ToTaggedOperation(this Operation operation)
        {
            // Each segment becomes a string via ToString. DelIns starts at SpecialTreatment.None,
            // so OperationTagger can still tag it, while Move passes its Id and Edits through.
            return operation switch
            {
                Equal equal => new TaggedEqual(equal.Eq.ToString()),
                DelIns delIns => new TaggedDelIns(delIns.Del.ToString(), delIns.Ins.ToString(), SpecialTreatment.None),
                Move move => new TaggedMove(move.Del.ToString(), move.Ins.ToString(), move.Id, move.Edits),
                _ => throw new InvalidCaseException(operation)
            };
        }
    }
}
