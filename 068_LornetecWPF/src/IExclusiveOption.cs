/*
 * Describes one enum-valued choice, with a label and a selection flag.
 */
using System;

namespace Lornetec.WPF
{
    public interface IExclusiveOption<T>
        where T : Enum
    {
        T Value { get; }
        string DisplayName { get; }
        bool IsSelected { get; set; }
    }
}
