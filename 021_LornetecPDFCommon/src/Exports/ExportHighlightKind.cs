/*
 * Six highlight kinds: insert, delete, both sides of a replace, and both ends of a move.
 */
#pragma warning disable format // because we use a one-line enum

namespace Lornetec.PDF.Common.Exports;

public enum ExportHighlightKind { Insert, Delete, ReplaceInsert, ReplaceDelete, MoveFrom, MoveTo }
