/*
 * Turns a math diff node into a revision according to which side of the pair is present.
 */
namespace Lornetec.Docx.Compare.Math;

using System;
using Lornetec.Docx.Model.Content;

static class DiffMathNodeExtensions
{
    /// <summary>
    /// Left only gives a Delete and right only gives an Insert. With both present the result is
    /// null, meaning no revision, and with both absent it throws.
    /// </summary>
    public static Revision ToRevision(this DiffMathNode diff, string? author, string? date) => diff switch
    {
        { ElementLeft: null, ElementRight: null } => throw new MathCompareException("impossible!"),
        { ElementLeft: not null, ElementRight: null } => new Revision.Delete(author, date),
        { ElementLeft: null, ElementRight: not null } => new Revision.Insert(author, date),
        _ => null
    };
}
