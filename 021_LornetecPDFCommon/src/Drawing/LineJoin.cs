/*
 * Lists three corner styles for lines; Miter is zero, so it is the default.
 */
#pragma warning disable format // because we use a one-line enum

namespace Lornetec.PDF.Common.Drawing;

public enum LineJoin { Miter, Round, Bevel }
