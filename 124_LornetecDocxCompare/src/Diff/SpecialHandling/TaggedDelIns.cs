/*
 * Records for diff operations: unchanged text, and a tagged delete/insert pair.
 */
namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

internal record TaggedEqual(string Text) : ITaggedOperation;

internal record TaggedDelIns(string Del, string Ins, SpecialTreatment Tag) : ITaggedOperation;
