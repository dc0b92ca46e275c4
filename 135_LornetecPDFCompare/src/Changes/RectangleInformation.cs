/*
 * Holds an immutable axis-aligned rectangle as four double edges that serialize as required JSON
 * members, and converts to and from the Rectangle primitive. The constructor checks that left does
 * not exceed right and top does not exceed bottom, and From goes through the same constructor, so
 * it gets the same check. ToRectangle reads the edges back through Deconstruct and truncates them
 * to whole numbers.
 */
namespace Lornetec.PDF.Compare.Changes;

using Lornetec.Json;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Runtime.Serialization;

[DataContract]
[Serializable]
public class RectangleInformation
{
    private double myLeft;
    [DataMember(Name = "left", EmitDefaultValue = true, IsRequired = true, Order = 0)]
    public double Left
    {
        get => myLeft;
        private set => myLeft = value;
    }

    private double myTop;
    [DataMember(Name = "top", EmitDefaultValue = true, IsRequired = true, Order = 1)]
    public double Top
    {
        get => myTop;
        private set => myTop = value;
    }

    private double myRight;
    [DataMember(Name = "right", EmitDefaultValue = true, IsRequired = true, Order = 2)]
    public double Right
    {
        get => myRight;
        private set => myRight = value;
    }

    private double myBottom;
    [DataMember(Name = "bottom", EmitDefaultValue = true, IsRequired = true, Order = 3)]
    public double Bottom
    {
        get => myBottom;
        private set => myBottom = value;
    }

    public RectangleInformation(double left, double top, double right, double bottom)
    {
        // Equal edges pass this check, giving zero width or height: left 10 with right 10 is
        // accepted, while left 10 with right 5 is not.
        Assert.That(AreCorrectCoordinates(left, top, right, bottom), "Invalid RectangleInformation - negative width or height.");

        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public static bool AreCorrectCoordinates(double left, double top, double right, double bottom) =>
        left <= right && top <= bottom;

    public override string ToString() => this.ToJson().AssertNotNull();

    public static RectangleInformation From(Rectangle rectangle) =>
        new RectangleInformation(
            left: rectangle.Left,
            top: rectangle.Top,
            right: rectangle.Right,
            bottom: rectangle.Bottom);

    /// <summary>
    /// The positional order is left, right, top, bottom, which differs from the constructor's left,
    /// top, right, bottom, so a deconstruction must list its variables in this order.
    /// </summary>
    public void Deconstruct(out double left, out double right, out double top, out double bottom)
    {
        left = Left;
        right = Right;
        top = Top;
        bottom = Bottom;
    }

    public Rectangle ToRectangle()
    {
        (double left, var right, var top, var bottom) = this;

        // The int cast truncates toward zero before widening to float, so 12.7 becomes 12 and -3.6
        // becomes -3.
        return new Rectangle(
            (float)(int)left,
            (float)(int)top,
            (float)(int)right,
            (float)(int)bottom);
    }
}
