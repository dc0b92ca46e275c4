namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>An inclusive span of page numbers.</summary>
public readonly record struct PageRun(int First, int Last)
{
    /// <summary>
    /// Both ends inclusive: 3 to 5 gives 3. Last below First gives zero or less.
    /// </summary>
    public int Count => Last - First + 1;
}
