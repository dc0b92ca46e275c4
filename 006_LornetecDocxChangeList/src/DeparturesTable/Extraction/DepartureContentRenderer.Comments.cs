using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal sealed partial class DepartureContentRenderer
{
    /// <summary>
    /// A comment reads as its author in bold, then the comment's own text. The text comes from the
    /// tokens the comment's operations name, shown without revision styling; ids not among the
    /// known tokens are skipped.
    /// </summary>
    private IEnumerable<IParagraphContent> GetCommentContent(CommentDetailsDto comment)
    {
        if (!string.IsNullOrEmpty(comment.Author))
        {
            yield return new Text(comment.Author + ": ")
                .SetStyle(new Style<RunProperties>
                {
                    Properties = RunProperties.Empty.With(new Bold(true)),
                });
        }

        IEnumerable<ExtendedTokenInfo> commentTokens = comment.Operations
            .SelectMany(operation => operation.GetTokensIds())
            .Distinct()
            .Select(id => tokensById.ValueOrDefault(id))
            .WhereNotNull();

        foreach (IParagraphContent content in GetClauseContent(commentTokens, useRevisions: false))
        {
            yield return content;
        }
    }
}
