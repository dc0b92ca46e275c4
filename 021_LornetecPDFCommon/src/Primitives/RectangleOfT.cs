/*
 * Holds four edges of any IConvertible type in an immutable struct, and turns a float Rectangle
 * into integer edges.
 */
using System;

namespace Lornetec.PDF.Common.Primitives;

public readonly struct Rectangle<T> where T : IConvertible
{
    private readonly T _left;
    private readonly T _right;
    private readonly T _top;
    private readonly T _bottom;

    public T Left => _left;
    public T Right => _right;
    public T Top => _top;
    public T Bottom => _bottom;

    public Rectangle(T left, T right, T top, T bottom)
    {
        _left = left;
        _right = right;
        _top = top;
        _bottom = bottom;
    }
    
    /// <summary>
    /// Outputs left, right, top, bottom, unlike the float Rectangle, which deconstructs as left,
    /// bottom, right, top.
    /// </summary>
    public void Deconstruct(out T left, out T right, out T top, out T bottom)
    {
        left = Left;
        right = Right;
        top = Top;
        bottom = Bottom;
    }
    public static Rectangle<int> FloatToInt(Rectangle rectangle)
    {
        // The named outs follow the float Rectangle's left, bottom, right, top order; each int
        // cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
        rectangle.Deconstruct(out float left, out float bottom, out float right, out float top);

        return new Rectangle<int>((int)left, (int)right, (int)top, (int)bottom);
    }
}
