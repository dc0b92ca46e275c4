using System;
using System.Numerics;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Image = SixLabors.ImageSharp.Image;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// A perceptual fingerprint of an image, reduced to its actual ink first.
///
/// <para>
/// The image is flattened onto its ground and cropped to the bounding box of everything that is not
/// within <c>BackgroundTolerance</c> of that ground, which removes the two things that have nothing to say about what the picture shows:
/// the background and the position.
/// A true-colour picture and the same picture saved with an indexed palette decode to pixel values a few levels apart
/// against a white ground, so the tolerance covers them both; the bounding box removes the margins around the drawing,
/// so two copies of a chart fingerprint to the same value.
/// </para>
/// </summary>
internal sealed class PerceptualImageHash
{
	// Side of the grayscale grid the difference hash and the variance are computed on.
	private const int HashSize = 32;

	// Cropped ink smaller than this on either side is not fingerprinted.
	private const int MinimumInkDimension = 16;

	// How far a channel may stray from the ground and still count as ground.
	private const int BackgroundTolerance = 24;

	// Below this grayscale variance the picture is a near-uniform field.
	private const double MinimumPictureVariance = 200d;

	private readonly ulong[] _bits;

	// The shorter side of the cropped ink.
	private readonly int _croppedDiagonal;

	private readonly int _croppedWidth;

	private readonly int _croppedHeight;

	private PerceptualImageHash(ulong[] bits, int width, int height)
	   {
			_bits = bits;
			_croppedWidth = width;
		_croppedHeight = height;
			_croppedDiagonal = System.Math.Min(width, height);
	  }

	public int CroppedWidth => _croppedWidth;

	public int CroppedHeight => _croppedHeight;

				/// <summary>
				/// The allowed bit distance grows with the smaller picture's shorter side: under 24
				/// pixels allows 6, under 40 allows 16, otherwise 32 of the 1024 bits.
				/// </summary>
				public static int MatchThreshold(PerceptualImageHash a, PerceptualImageHash b)

					=> System.Math.Min(a._croppedDiagonal, b._croppedDiagonal) < 24 ? 6 : System.Math.Min(a._croppedDiagonal, b._croppedDiagonal) < 40 ? 16 : 32;

	/// <summary>
	/// Uses the same shorter-side measure: 8 below 40 pixels, 20 otherwise.
	/// </summary>
	public static int MatchMargin(PerceptualImageHash a, PerceptualImageHash b)

		=> System.Math.Min(a._croppedDiagonal, b._croppedDiagonal) < 40 ? 8 : 20;

	public static bool TryCompute(byte[] imageBytes, out PerceptualImageHash? hash)
		=> TryCompute(imageBytes, Color.White, out hash);

	/// <summary>
	/// Fingerprint an embedded-picture file, or report that this library cannot decode it — EMF, WMF, a corrupt stream — which the caller turns into a neutral score.
	/// </summary>
	public static bool TryCompute(byte[] imageBytes, Color background, out PerceptualImageHash? hash)
	{
		hash = null;
		try
		{
			using var image = Image.Load<Rgba32>(imageBytes);
			// Cropping must come before the size and variance checks so they judge the ink, not
			// the margins.
			FlattenAndCrop(image, background);
			// A picture whose ink is narrower or shorter than 16 pixels gives no fingerprint and
			// returns false.
			if (image.Width < MinimumInkDimension || image.Height < MinimumInkDimension)
			{
				return false; // Nothing left to say about the picture.
			}

			if (PixelVariance(image, HashSize) < MinimumPictureVariance)
			{
				return false; // A near-uniform field has no shape worth fingerprinting.
			}
			hash = new PerceptualImageHash(DifferenceHash(image, HashSize), image.Width, image.Height);
			return true;
		}
		catch (UnknownImageFormatException) { return false; } catch (InvalidImageContentException) { return false; } catch (NotSupportedException) { return false; }
	}

	/// <summary>Compose a picture's own alpha over the paragraph's ground and discard everything flush with it.</summary>
	internal static void FlattenAndCrop(Image<Rgba32> image, Color background)
	{
		// Compose: a PNG's transparent border is not ink, only what lies under it is.
		image.Mutate(ctx =>
		{
			// Transparent pixels take the ground colour here, so the tolerance test below sees
			// them as paper.
			ctx.BackgroundColor(background);
		});

		var paper = background.ToPixel<Rgba32>();
		// These start out inverted so that a picture with no ink leaves right below left and
		// bottom below top.
		int left = image.Width, right = -1, top = image.Height, bottom = -1;
		for (int y = 0; y < image.Height; y++)
		{
			for (int x = 0; x < image.Width; x++)
			{
				var p = image[x, y];
				// A pixel is ground only when all three channels lie within 24 levels of the
				// paper; alpha is not checked because the picture was flattened above.
				if (System.Math.Abs(p.R - paper.R) <= BackgroundTolerance
				  && System.Math.Abs(p.G - paper.G) <= BackgroundTolerance
				  && System.Math.Abs(p.B - paper.B) <= BackgroundTolerance)
				{
					continue;
				}

				if (x < left) { left = x; }
				if (x > right) { right = x; }
				if (y < top) { top = y; }
				if (y > bottom) { bottom = y; }
			}
		}

		if (right < left || bottom < top)
		{
			return; // Blank — leave the image whole rather than invent a 1x1 fingerprint.
		}

		if (left == 0 && top == 0 && right == image.Width - 1 && bottom == image.Height - 1)
		{
			return; // Ink right to every edge: nothing to trim, and no point cropping.
		}

		// Bounds are inclusive, hence the plus one: ink from x 10 to 19 gives a width of 10.
		image.Mutate(ctx => ctx.Crop(new Rectangle(left, top, right - left + 1, bottom - top + 1)));
	}

	/// <summary>
	/// Count the bits that differ.
	/// </summary>
	public int Distance(PerceptualImageHash other)
	{
		int distance = 0;
		// Both hashes come from the same HashSize, so the arrays have equal length; with 32, 1024
		// bits fill 16 words.
		for (int i = 0; i < _bits.Length; i++)
		{
			distance += BitOperations.PopCount(_bits[i] ^ other._bits[i]);
		}

		return distance;
	}

	/// <summary>
	/// A grayscale difference hash: the image is stretched to <paramref name="size"/> + 1 by <paramref name="size"/>
	/// and each bit records whether a pixel is darker than its right-hand neighbour.
	/// </summary>
	private static ulong[] DifferenceHash(Image<Rgba32> image, int size)
	{
		// The extra column gives every one of the size pixels in a row a right-hand neighbour to
		// compare with.
		using var reduced = image.Clone(ctx => ctx.Grayscale().Resize(new ResizeOptions
		{
			Size = new Size(size + 1, size),
			Mode = ResizeMode.Stretch,
		}));

		// This rounds up to whole 64-bit words; bit n lands in word n / 64 at position n % 64.
		var bits = new ulong[(size * size + 63) / 64];
		int bit = 0;
		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				// Only R is read because the grayscale step makes the three channels equal.
				if (reduced[x, y].R < reduced[x + 1, y].R)
				{
					bits[bit >> 6] |= 1UL << (bit & 63);
				}

				bit++;
			}
		}

		return bits;
	}

	/// <summary>The variance of the grayscale levels of the image stretched to <paramref name="size"/> by <paramref name="size"/>.</summary>
	private static double PixelVariance(Image<Rgba32> image, int size)
	{
		using var reduced = image.Clone(ctx => ctx.Grayscale().Resize(new ResizeOptions
		{
			Size = new Size(size, size),
			Mode = ResizeMode.Stretch,
		}));

		double sum = 0d;
		double sumOfSquares = 0d;
		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				double level = reduced[x, y].R;
				sum += level;
				sumOfSquares += level * level;
			}
		}

		double count = (double)size * size;
		double mean = sum / count;
		// The population variance is E[x squared] minus the squared mean; a flat grey field gives
		// 0, which falls below the 200 cut-off.
		return sumOfSquares / count - mean * mean;
	}
}
