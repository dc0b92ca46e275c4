/*
 * Lists the two kinds of cell edit: a removal or an addition.
 */
using System;

namespace Lornetec.Xlsx.Redline.Comparison;

internal enum CellOperationType
{
    Deletion,
    Insertion,
}
