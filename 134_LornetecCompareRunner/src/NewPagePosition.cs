/*
 * Bit flags for where a new page goes; Both is Start | End, value 3.
 */
using System;

namespace Lornetec.CompareRunner;

[Flags]
public enum NewPagePosition
{
    Skipped = 0,
    Start = 1,
    End = 2,
    Both = Start | End,
}
