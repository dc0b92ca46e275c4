using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Comments;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.ChangeList.Serializers;

/// <summary>
/// Wraps the result of <see cref="DocumentComponentSerializer.SerializeComments"/>.
/// </summary>
/// <remarks>
///   Currently these properties, <see cref="Comments"/>
///   * <see cref="CommentAnchorTokens"/>
///   are used by the <see cref="SerializationContext"/> to report Redline API debug info.
///   That class assumes that comments appear at most once in a comment reference token,
///   but it is possible for comments ot appear in multiple contexts in a single document 
///   (e.g. changes to a comment anchored in text before / after tracked changes and anchored in an "expanded comment").
///   Whilst it's fine to support the debug info for the common case, at some stage we should
///   change the way that the <see cref="SerializationContext"/> type works so that it can be fully supported.
/// </remarks>
internal readonly record struct CommentSerializationResult(
  IReadOnlyList<CommentDetails> Comments,
  IReadOnlyDictionary<CommentId, CommentAnchorToken> CommentAnchorTokens)
{
  /// <summary>
  /// The serialized comments, in the same order as the <see cref="Document.CommentReferences"/> collection.
  /// Note: the result count will be less than the collection count if any comments are missing.
  /// </summary>
  public IReadOnlyList<CommentDetails> Comments { get; init; } = Comments;
  
  /// <summary>
  /// The <see cref="CommentAnchorToken"/> instance for each <see cref="CommentId"/>.
  /// </summary>
  public IReadOnlyDictionary<CommentId, CommentAnchorToken> CommentAnchorTokens { get; init; } = CommentAnchorTokens;
}
