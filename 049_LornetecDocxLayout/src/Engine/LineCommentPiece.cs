/*
 * Holds a Start to End span with Left and Right edges and an Rtl flag.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal readonly record struct LineCommentPiece(
	int Start,
	int End,
	double Left,
	double Right,
	bool Rtl);
