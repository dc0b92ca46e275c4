/*
 * Three kinds of drop target: an entry, a section, or the end.
 */
namespace Lornetec.Bind.Engine.Operations;

internal enum DropKind
{
    Entry,
    Section,
    End,
}
