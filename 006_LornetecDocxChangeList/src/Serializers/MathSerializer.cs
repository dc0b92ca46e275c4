using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class MathSerializer
{
    public static IEnumerable<Token> HandleOMath(OMath math, TokenId parentId, ChangeListState state)
    {
        var mathId = state.TokenIdManager.GetNextTokenId();
        // The shaded result is discarded and the math node is not replaced, unlike the image
        // handlers.
        state.Shader.Shade(math, mathId);

        var (revision, hasCustom) = GetMathRevision(math);
        yield return new MathToken(mathId, parentId, revision, hasCustom);
    }

    /// <summary>
    /// Determine the math revision based on its revisable descendants.
    /// A revision is only reported when all descendants share the same revision type;
    /// the flag tells whether any descendant carries a revision at all.
    /// </summary>
    private static (Revision? Revision, bool hasCustom) GetMathRevision(OMath math)
    {
        var revisions = math.Descendants<IRevisable>()
            .Select(r => r.Revision)
            .ToList();

        // True when any descendant has a revision, even if the kinds differ.
        var hasCustom = revisions.Any(r => r is not null);
        var uniqueRevisions = revisions.Select(d => d?.GetType()).Distinct().ToList();

        // Zero descendants or mixed kinds give null. Unrevised descendants count as their own null
        // kind, so mixing them with revised ones also gives null.
        if (uniqueRevisions.Count != 1)  
            return (null, hasCustom);

        return (revisions.First(), hasCustom);
    }
}
