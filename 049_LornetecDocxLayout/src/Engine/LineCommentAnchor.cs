/*
 * Pairs a comment anchor with an x position; Offset defaults to 0.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal readonly record struct LineCommentAnchor(
	CommentAnchor Anchor,
	double X,
	int Offset = 0);
