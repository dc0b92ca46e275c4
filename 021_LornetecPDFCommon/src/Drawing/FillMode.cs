/*
 * Lists two fill rules; Winding is zero, so it is the default value.
 */
#pragma warning disable format // because we use a one-line enum

namespace Lornetec.PDF.Common.Drawing;

public enum FillMode { Winding, Alternate }
