namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A glyph's ink halo off its reservation: how far the shadow paints
/// left and right of the run's trailing boundary and below the line
/// reservation.
/// <see cref="BlurPoints"/> is the shadow blur radius off the full em;
/// <see cref="DownPoints"/> is the downward shadow offset off the full
/// em. Neither is added to the emitted ink size.
/// </summary>
/// <param name="BlurPoints">
/// The blur radius off the full em at the run's font size.
/// </param>
/// <param name="DownPoints">
/// The downward offset off the full em at the run's font size.
/// </param>
internal readonly record struct ShadowReach(
	double BlurPoints,
	double DownPoints)
{
	private const double ReachCoefficientScale = 0.05;
	private const double ReachCoefficientExponent = 0.7;

	/// <summary>
	/// The reach coefficient, of the form <c>0.05 * x^0.7</c>.
	/// </summary>
	/// <param name="fontSizePoints">
	/// The input size, in points.
	/// </param>
	/// <returns>
	/// The idealized blur-radius coefficient off the full em.
	/// </returns>
	public static double Coefficient(double fontSizePoints)
	{
		// Grows slower than the size itself: at 10 pt this gives about 0.25, at 40 pt about 0.66,
		// so quadrupling the size less than triples the coefficient.
		return ReachCoefficientScale *
			Math.Pow(fontSizePoints, ReachCoefficientExponent);
	}

	/// <summary>
	/// The idealized side the halo takes from the line's ascent: zero,
	/// since the halo does not spill above the ink.
	/// </summary>
	/// <param name="fontSizePoints">
	/// Heading size in points.
	/// </param>
	/// <returns>
	/// Zero points.
	/// </returns>
	public double AscentReservation(double fontSizePoints)
	{
		// The size argument is ignored; nothing is taken from the ascent whatever the size.
		return 0;
	}

	/// <summary>
	/// The idealized side the halo takes from the line's descent: the
	/// downward shadow offset.
	/// </summary>
	/// <param name="fontSizePoints">
	/// Heading size in points.
	/// </param>
	/// <returns>
	/// The downward offset off the heading size.
	/// </returns>
	public double DescentReservation(double fontSizePoints)
	{
		// Returns the stored offset whatever size is passed, so that offset must already be scaled
		// to the run's font size.
		return DownPoints;
	}

	/// <summary>
	/// Whether the halo spills nowhere and the metrics model is unchanged.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			// Exact comparison with zero; any nonzero value, even a negative or tiny one, counts
			// as spilling.
			return BlurPoints == 0 && DownPoints == 0;
		}
	}
}
