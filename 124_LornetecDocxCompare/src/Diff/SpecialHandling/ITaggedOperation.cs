namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

/// <summary>
/// One operation of a diff after the taggers have run: a <see cref="TaggedEqual"/>, a
/// <see cref="TaggedDelIns"/> or a <see cref="TaggedMove"/>.
/// </summary>
internal interface ITaggedOperation;
