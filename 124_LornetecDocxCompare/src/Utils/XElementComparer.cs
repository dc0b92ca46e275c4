/*
 * Diffs two XML elements of the same name by encoding each into atoms, diffing the two atom
 * sequences, decoding the result back into XML nodes and placing them under a childless copy of
 * the right element. The part context is pushed for the whole comparison and popped on every exit.
 */
#nullable enable
namespace Lornetec.Docx.Compare.Diff;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utils;
using Diff.Atom;
using DiffElements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Format;
using State;
using Xml;

internal static class XElementComparer
{
    public static XElement Compare(
        IReadOnlyXElement leftElement,
        IReadOnlyXElement rightElement,
        IReadOnlyDocxPart leftPart,
        IReadOnlyDocxPart rightPart,
        DocxPart revisionPart,
        ComparisonState state)
    {
        Assert.That(
            leftElement.Name == rightElement.Name,
            "Can only compare elements of the same type");

        // Cancellation is checked once, before any encoding work starts.
        state.CancellationToken?.ThrowIfCancellationRequested();

        try
        {
            // Encoding, diffing and decoding all run inside this context.
            state.PartContext.PushContext(leftPart, rightPart, revisionPart);

            var leftJaggedAtoms = state
                .XElementCodec
                .Encode(leftElement, leftPart)
                .ToArray();
            var rightJaggedAtoms = state
                .XElementCodec
                .Encode(rightElement, rightPart)
                .ToArray();

            IReadOnlyList<IDifferenceAtom> diffs = AtomDiffer.BasicDiff(
                leftJaggedAtoms,
                rightJaggedAtoms,
                state);

            // Every matched atom pair must share the same chain of ancestor names, or the
            // assertion fails.
            Assert.That(
                diffs
                    .Where(dat => dat.ChangeType == ChangeType.Match)
                    .Where(dat => !dat.LeftAtom.Ancestors.Select(a => a.Name)
                        .SequenceEqual(dat.RightAtom.Ancestors.Select(a => a.Name)))
                    .IsNullOrEmpty(),
                "can only match text with equivalent ancestors");

            var assembledXml = state.XElementCodec
                .Decode(diffs)
                .ToArray()
                .SelectMany(node => node.ToXElements(state))
                .ToList();

            // The result keeps the right element's shell, takes namespace declarations from both
            // sides and holds the decoded nodes as children.
            var diffRoot = rightElement.CloneWithoutChildren();
            DocxUtils.MergeNamespaceDeclarations(leftElement, rightElement, diffRoot);

            diffRoot.Add(assembledXml.ToArray());
            return diffRoot;
        }
        finally
        {
            // Runs on every exit, so a throw in encoding, diffing or decoding still pops the
            // pushed context.
            state.PartContext.PopContext();
        }
    }
}
