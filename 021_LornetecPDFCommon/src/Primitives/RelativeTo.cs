/*
 * Two choices, LargerEdge and SmallerEdge; LargerEdge is zero, so it is the default.
 */
#pragma warning disable format // because we use a one-line enum

namespace Lornetec.PDF.Common.Primitives;

public enum RelativeTo { LargerEdge, SmallerEdge }
