/*
 * Lists three line end styles; Butt is zero, so it is the default.
 */
#pragma warning disable format // because we use a one-line enum

namespace Lornetec.PDF.Common.Drawing;

public enum LineCap { Butt, Round, Square }
