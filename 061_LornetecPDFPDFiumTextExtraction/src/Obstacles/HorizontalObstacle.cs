/*
 * Models a horizontal line segment at height Y from StartX to EndX, and exposes its endpoints, its
 * length and a zero-height bounding rectangle.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFiumTextExtraction.Obstacles;

public class HorizontalObstacle : IObstacle
{
	public Color Color { get; }
	public readonly double Y;

	public readonly double StartX;
	public readonly double EndX;
	public Point StartPoint => new(StartX, Y);
	public Point EndPoint => new(EndX, Y);

	public double Length => EndX - StartX;

	public Rectangle Bounds => new(
		StartX,
		EndX,
		Y,
		Y,
		ignoreSanityChecks: false
	);

	public HorizontalObstacle(
		double y,
		double startX,
		double endX,
		Color? color = null
	)
	{
		Y = y;
		StartX = startX;
		EndX = endX;
		// The colour defaults to black when none is given.
		Color = color ?? Color.Black;
		// Asserts a positive span: startX 10 and endX 30 give a Length of 20, while equal ends
		// fail the check.
		Assert.That(EndX > StartX, "EndX > StartX");
	}

	public override string ToString()
	{
		return $"{nameof(HorizontalObstacle)}(y: {Y}, startX: {StartX}, endX: {EndX})";
	}
}
