namespace Lornetec.Bind.Worker.Contracts;

/// <summary>The supervisor's identity for a worker (<c>w7</c>),
/// independent of its OS pid (which the worker reports in
/// <see cref="Hello"/>).</summary>
public readonly record struct WorkerId(int Value)
{
    /// <summary>
    /// Value 7 formats as "w7"; a negative Value formats as "w-3".
    /// </summary>
    public override string ToString() => $"w{Value}";
}
