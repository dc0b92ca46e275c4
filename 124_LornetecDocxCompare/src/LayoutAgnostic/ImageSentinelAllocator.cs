using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

using SixLabors.ImageSharp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>Assigns a sentinel to each distinct image graphic, consolidating duplicates.</summary>
internal sealed class ImageSentinelAllocator
{
	private readonly SpecialCharacterManager _specialCharacters;
	private readonly bool _usePerceptualMatching;
	private readonly Color _background;
	private readonly Dictionary<string, char> _sentinelsByHash = new();
	private readonly List<PerceptualBucket> _buckets = new();


	/// <param name="specialCharacters">Allocator for sentinel characters.</param>
	/// <param name="usePerceptualMatching">
	/// When true, the allocator also consults a <see cref="PerceptualImageHash"/> so that graphics
	/// whose hashes differ but whose pixels match can share a sentinel.
	/// </param>
	/// <param name="background">
	/// Background color used when hashing and rasterizing bitmaps. Defaults to
	/// <see cref="Color.White"/>.
	/// </param>
	public ImageSentinelAllocator(
		SpecialCharacterManager specialCharacters,
		bool usePerceptualMatching = false,
		Color? background = null)
	{
		_specialCharacters = specialCharacters;
		_usePerceptualMatching = usePerceptualMatching;
		_background = background ?? Color.White;
	}


	/// <summary>
	/// Returns the sentinel for the image referenced by the <c>w:drawing</c>/<c>w:pict</c> a:blip
	/// embed, or null if the relationship cannot be resolved.
	/// </summary>
	public char? SentinelFor(IReadOnlyXElement embed, IReadOnlyDocxPart part)
	{
		var imageRef = ImageEmbeds.ImageRelationship(embed);
		if (imageRef is null)
			return null;

		var (relationshipId, isExternal) = imageRef.Value;
		var hash = ImageUtils.GetImageHash(part, relationshipId, isExternal);
		// An unreadable image gets a fresh sentinel every time and is never cached, so two
		// unresolvable images never compare equal.
		if (hash is null)
			return _specialCharacters.GetNextSpecialCharacter<Sentinel>();

		if (_sentinelsByHash.TryGetValue(hash, out var sentinel))
			return sentinel;

		PerceptualImageHash? perceptualHash = null;
		byte[]? imageBytes = null;
		// Perceptual matching runs only for embedded relationships that resolve to a part;
		// everything else relies on the exact hash alone.
		if (_usePerceptualMatching && !isExternal && part.TryGetPartById(relationshipId, out var relPart))
		{
			imageBytes = ReadAllBytes(relPart);
			if (PerceptualImageHash.TryCompute(imageBytes, _background, out perceptualHash) &&
				(TryFindPerceptualMatch(perceptualHash, out var matchedSentinel) ||
				 TryFindAlignedBlockMatch(perceptualHash, imageBytes, out matchedSentinel)))
			{
				// Caching the exact hash under the matched sentinel lets a repeat of this same
				// graphic skip the perceptual search.
				_sentinelsByHash[hash] = matchedSentinel;
				return matchedSentinel;
			}
		}

		sentinel = _specialCharacters.GetNextSpecialCharacter<Sentinel>();
		_sentinelsByHash[hash] = sentinel;
		// Aligned-block bucket: store raw bytes so later images can be compared at full
		// resolution rather than through the phash alone.
		if (perceptualHash is not null)
		{
			// Buckets too small or large for block diffing keep empty bytes, so they can still
			// match by phash but never load a raster later.
			var bytesForBucket = AlignedBlockDiff.IsEligible(
				perceptualHash.CroppedWidth, perceptualHash.CroppedHeight)
				? (imageBytes ?? Array.Empty<byte>())
				: Array.Empty<byte>();
			_buckets.Add(new PerceptualBucket(perceptualHash, bytesForBucket, sentinel));
		}
		return sentinel;
	}


	private bool TryFindAlignedBlockMatch(
		PerceptualImageHash queryHash,
		byte[] queryBytes,
		out char bestMatch)
	{
		bestMatch = default;

		if (!AlignedBlockDiff.IsEligible(queryHash.CroppedWidth, queryHash.CroppedHeight))
			return false;

		// Only consider buckets that could plausibly be the same graphic, nearest phash first.
		var candidates = _buckets
			.Where(b => AlignedBlockDiff.IsEligible(b.Hash.CroppedWidth, b.Hash.CroppedHeight)
			            && AlignedBlockDiff.DimsCompatible(
				            queryHash.CroppedWidth, queryHash.CroppedHeight,
				            b.Hash.CroppedWidth, b.Hash.CroppedHeight))
			.OrderBy(b => queryHash.Distance(b.Hash))
			.Take(4)
			.ToList();
		if (candidates.Count == 0)
			return false;

		var queryRaster = AlignedBlockDiff.GrayRaster.TryLoad(queryBytes, _background);
		if (queryRaster is null)
			return false;

		// Track the best and second-best scores.
		var bestScore = double.MaxValue;
		var secondBestScore = double.MaxValue;

		foreach (var bucket in candidates)
		{
			var bucketRaster = AlignedBlockDiff.GrayRaster.TryLoad(bucket.ImageBytes, _background);
			if (bucketRaster is null)
				continue;

			var score = AlignedBlockDiff.Score(queryRaster, bucketRaster);
			if (score < bestScore)
			{
				secondBestScore = bestScore;
				bestScore = score;
				bestMatch = bucket.Sentinel;
			}
			else if (score < secondBestScore)
			{
				secondBestScore = score;
			}
		}

		// Acceptance weighs the best score against the runner-up, so a query close to two
		// different graphics can be rejected.
		return AlignedBlockDiff.Accept(bestScore, secondBestScore);
	}

	private bool TryFindPerceptualMatch(PerceptualImageHash queryHash, out char bestMatch)
	{
		bestMatch = default;
		var bestDistance = int.MaxValue;
		var secondBestDistance = int.MaxValue;
		PerceptualImageHash? bestHash = null;

		foreach (var bucket in _buckets)
		{
			var d = queryHash.Distance(bucket.Hash);
			if (d < bestDistance)
			{
				secondBestDistance = bestDistance;
				bestDistance = d;
				bestHash = bucket.Hash;
				bestMatch = bucket.Sentinel;
			}
			else if (d < secondBestDistance)
			{
				secondBestDistance = d;
			}
		}

		// No buckets yet means there is nothing to share with.
		if (bestHash is null)
			return false;

		var threshold = PerceptualImageHash.MatchThreshold(queryHash, bestHash);
		var margin = PerceptualImageHash.MatchMargin(queryHash, bestHash);

		// A match needs both a small distance and a clear gap to the second candidate; with a
		// single bucket the second distance stays int.MaxValue, so the gap test passes.
		return bestDistance <= threshold && secondBestDistance - bestDistance >= margin;
	}

	private static byte[] ReadAllBytes(IReadOnlyDocxPart part)
	{
		using var stream = part.GetStream();
		using var ms = new MemoryStream();
		stream.CopyTo(ms);
		return ms.ToArray();
	}


	private readonly record struct PerceptualBucket(PerceptualImageHash Hash, byte[] ImageBytes, char Sentinel);


	/// <summary>
	/// Type tag only, so these sentinels come from a separate allocation sequence in the manager.
	/// </summary>
	private sealed class Sentinel;
}
