/*
 * These are combinable bit flags; both Keep options together give the value 3.
 */
using System;

namespace Lornetec.Docx.Compare.Preprocessing {
    [Flags]
    internal enum RemoveOptions {
        None = 0,
        KeepPageDependentFields = 1 << 0,
        KeepFieldsWithoutCache = 1 << 1
    }
}
