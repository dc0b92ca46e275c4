/*
 * Endless enumerator over the labels an Ordinal gives, starting at the level's Start value.
 * MoveNext always returns true, so a caller has to stop by itself, for example with Take. Current
 * calls At again on each read. Reset returns the position to just before Start.
 */
using System.Collections;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public sealed class OrdinalGenerator : IEnumerator<string>
{
    Ordinal ordinal;
    NumberingLevel level;
    int index;

    public OrdinalGenerator(Ordinal ordinal, NumberingLevel level)
    {
        this.ordinal = ordinal;
        this.level = level;
        this.index = this.level.Start - 1;
    }

    public bool MoveNext()
    {
        // MoveNext increments before Current is read, so the first value produced is Start.
        this.index += 1;
        return true;
    }

    public void Reset()
    {
        this.index = this.level.Start - 1;
    }

    public string? Current => this.ordinal.At(this.index);

    object? IEnumerator.Current => Current;

    public void Dispose()
    {
    }
}
