using System.Globalization;

using Lornetec.Dms.InputFile;

using JetBrains.Annotations;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Orders a whole group of documents, by the first dimension that tells every file apart.
/// </summary>
/// <remarks>
/// Each <see cref="Dimension"/> is one way of reading a number off every file in the group. A
/// dimension is chosen only when it <i>separates</i> the group - no reading is ambiguous and no two
/// files read alike. Dimensions are tried in declaration order, first requiring every file to read,
/// then allowing one file without a reading where the dimension treats that absence as earlier.
/// </remarks>
public static class GroupOrderer
{
	/// <summary>
	/// The dimensions, in the order they are tried.
	/// </summary>
	static readonly Dimension[] Dimensions =
	{
		// The document management system's own version fields.
		new("dms-version", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromDmsField(f, static d => d.Version);
		}, LacksDocumentId),
		new("dms-display-version", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromDmsField(f, static d => d.DisplayVersion);
		}, LacksDocumentId),
		new("dms-major-version", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromDmsField(f, static d => d.MajorVersion);
		}, LacksDocumentId),

		// Explicit filename tokens.
		new("version", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FilenameVersion(f);
		}, null),
		new("revision", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.Revision);
		}, null),
		new("date", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.Date);
		}, null),
		new("semver", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.SemVer);
		}, null),

		// Document metadata, where a reader reports it.
		new("doc-revision", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider m)
		{
			return Reading.From(m.TryRead(f)?.Revision);
		}, null),
		new("doc-modified", OrderConfidence.Strong, delegate (IInputFile f, IDocumentMetadataProvider m)
		{
			return Reading.From(m.TryRead(f)?.Modified?.Ticks);
		}, null),
		new("order-word", OrderConfidence.Weak, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.OrderWord);
		}, null),
		new("year", OrderConfidence.Weak, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.Year);
		}, null),
		new("number", OrderConfidence.Weak, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.Number);
		}, null),
		new("copy-suffix", OrderConfidence.Weak, delegate (IInputFile f, IDocumentMetadataProvider a)
		{
			return FromToken(f, TokenType.CopySuffix);
		}, null),
		new("doc-created", OrderConfidence.Weak, delegate (IInputFile f, IDocumentMetadataProvider m)
		{
			return Reading.From(m.TryRead(f)?.Created?.Ticks);
		}, null)
	};

	/// <summary>
	/// Orders <paramref name="files"/> by the best dimension that separates them, or declines.
	/// </summary>
	public static GroupOrdering Order(

		[ItemNotNull] IReadOnlyList<IInputFile> files,
		IDocumentMetadataProvider? metadata = null)
	{
		ArgumentNullException.ThrowIfNull(files);

		// A single file or an empty list is returned in its given order, declined.
		if (files.Count < 2)
		{
			return new GroupOrdering(files, OrderConfidence.Declined, null, "Nothing to order");
		}

		metadata ??= NoDocumentMetadataProvider.Instance;

		// A background provider gets a view over the whole group.
		if (metadata is BackgroundDocumentMetadataProvider holder)
		{
			metadata = holder.ForGroup(files);
		}

		// Both passes run over every dimension. A weak dimension that every file reads therefore
		// wins over a strong dimension that one file lacks, and a one-file-short order is used
		// only when no dimension separates the whole group.
		foreach (var mostCertainFirst in new[]
		{
			true,
			false
		})
		{
			foreach (var dimension in Dimensions)
			{
				// Read every file under this dimension before deciding anything about it.
				var readings = files.Select(a => dimension.Read(a, metadata)).ToList();

				if (readings.Any(a => a.IsAmbiguous))
				{
					continue;
				}

				var values = readings.Where(a => a.Value.HasValue).Select(a => a.Value!.Value).ToList();
				// Only the files that read are checked for duplicates, so in the second pass one
				// file without a reading does not count as a clash. A group where nobody reads is
				// skipped, because there is nothing to order by.
				if (values.Count == 0 || values.Distinct().Count() != values.Count)
				{
					continue;
				}

				if (mostCertainFirst)
				{
					// Every file must read.
					if (values.Count == files.Count)
					{
						return Sorted(files, readings, dimension, dimension.Confidence, $"Ordered by {dimension.Name}");
					}
				}
				else if (files.Count - values.Count <= 1
					&& !files.Where((a, i) => !readings[i].Value.HasValue).Any(a => !dimension.AbsenceIsEarlierFor(a)))
				{
					// One file short: the file without a reading goes first.
					return Sorted(files, readings, dimension, OrderConfidence.Weak, $"Ordered by {dimension.Name}; the file without one treated as earlier") with
					{
						ByAbsence = true
					};
				}
			}
		}

		return new GroupOrdering(files, OrderConfidence.Declined, null, "No dimension separated these files");

		static GroupOrdering Sorted(

			[ItemNotNull] IReadOnlyList<IInputFile> files,
			[ItemNotNull] IReadOnlyList<Reading> readings,
			Dimension dimension,
			OrderConfidence confidence,
			string reason)
		{
			// Earliest first; a file without a reading sorts before every file with one.
			var ordered = files
				.Select((IInputFile a, int i) => (File: a, Key: readings[i].Value.GetValueOrDefault(long.MinValue)))
				.OrderBy(a => a.Key)
				.Select(a => a.File)
				.ToList();

			return new GroupOrdering(ordered, confidence, dimension.Name, reason);
		}
	}

	/// <summary>
	/// Reads a dimension from a version field of a DMS document.
	/// </summary>
	static Reading FromDmsField(IInputFile a, Func<IDmsInputFile, string?> field)
	{
		if (a is not IDmsInputFile dms)
		{
			return Reading.Empty;
		}

		if (TryParseVersion(field(dms), out var read))
		{
			return new(read, false);
		}

		if (!IsUnversionedDmsDocument(dms))
		{
			return Reading.Empty;
		}

		// A DMS document that carries no version at all reads as the newest.
		return new(long.MaxValue, false);
	}

	private static bool IsUnversionedDmsDocument(IDmsInputFile a) => !string.IsNullOrEmpty(a.DocumentId)
		&& string.IsNullOrWhiteSpace(a.Version)
		&& string.IsNullOrWhiteSpace(a.DisplayVersion)
		&& string.IsNullOrWhiteSpace(a.MajorVersion);

	/// <summary>
	/// Whether every file carries a version in its name, and no two of those versions agree.
	/// </summary>
	internal static bool HasDistinctFilenameVersions([ItemNotNull] IReadOnlyList<IInputFile> files)
	{
		var readings = files.Select(a => FromToken(a, TokenType.Version, TokenType.VersionFinal)).ToList();
		// Any ambiguous file or any file without a version fails this check. Distinct runs over
		// the values themselves, so two equal versions make the count fall short.
		return readings.All(a => a.Value.HasValue && !a.IsAmbiguous) && readings.Select(a => a.Value).Distinct().Count() == readings.Count;
	}

	/// <summary>
	/// The version the file name carries, falling back to a DMS tag version.
	/// </summary>
	static Reading FilenameVersion(IInputFile a)
	{
		var token = FromToken(a, TokenType.Version, TokenType.VersionFinal);
		// The DMS tag version is used only when the name has no version or final token. An
		// ambiguous version token is returned as is and is not replaced by the tag.
		return token.Value.HasValue || token.IsAmbiguous ? token : FromToken(a, TokenType.DmsTagVersion);
	}

	/// <summary>
	/// Reads the highest ordinal among the file name's tokens of the given types.
	/// </summary>
	static Reading FromToken(IInputFile a, params TokenType[] types)
	{
		var tokens = DocumentGrouping.Lex(a).Where(t => types.Contains(t.Type)).ToList();

		if (tokens.Count == 0)
		{
			return Reading.Empty;
		}

		// One ambiguous token of the requested types makes the whole reading ambiguous. Any
		// ambiguous reading in the group makes Order skip that dimension.
		if (tokens.Any(t => t.IsAmbiguous))
		{
			return Reading.Ambiguous;
		}

		// A final version is later than any numbered one.
		if (tokens.Any(t => t.Type == TokenType.VersionFinal))
		{
			// Every final token reads long.MaxValue, so two "final" files tie, and the dimension
			// does not separate them.
			return new(long.MaxValue, false);
		}

		var ordinals = tokens.Where(t => t.Ordinal.HasValue).Select(t => t.Ordinal!.Value).ToList();
		// Tokens that carry no ordinal are ignored. When none have one, the file reads as empty.
		return ordinals.Count != 0 ? new Reading(ordinals.Max(), false) : Reading.Empty;
	}

	/// <summary>
	/// Parses a version of up to three dot-separated numbers into one comparable value.
	/// </summary>
	static bool TryParseVersion(string? text, out long version)
	{
		version = 0;
		if (string.IsNullOrWhiteSpace(text))
		{
			return false;
		}

		var parts = text.Trim().Split('.');
		if (parts.Length > 3 || parts.Length == 0)
		{
			return false;
		}

		var components = new long[3];
		for (var i = 0; i < parts.Length; i++)
		{
			// NumberStyles.None rejects signs, spaces and empty parts, so "1..2" or "-1" fail.
			// Missing trailing parts stay zero, so "2" and "2.0.0" read alike.
			if (!long.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out components[i]))
			{
				return false;
			}
		}

		return FileNameLexer.TryCompose(components[0], components[1], components[2], out version);
	}

	/// <summary>
	/// Whether the file is not a DMS document with a document id.
	/// </summary>
	private static bool LacksDocumentId(IInputFile a)
	{
		// A null or empty DocumentId also counts as lacking an id.
		return a is not IDmsInputFile { DocumentId.Length: > 0 };
	}

	/// <summary>
	/// One way of reading a number off a file.
	/// </summary>
	private sealed record Dimension(
		string Name,
		OrderConfidence Confidence,
		Func<IInputFile, IDocumentMetadataProvider, Reading> Read,
		Func<IInputFile, bool>? AbsenceMeansEarlierFor = null)
	{
		/// <summary>
		/// Whether <paramref name="file"/> may be treated as earlier than every file that reads.
		/// </summary>
		public bool AbsenceIsEarlierFor(IInputFile file) => AbsenceMeansEarlierFor?.Invoke(file) ?? true;
	}

	/// <summary>
	/// One dimension's reading of one file.
	/// </summary>
	private readonly record struct Reading(long? Value, bool IsAmbiguous)
	{
		/// <summary>
		/// No reading.
		/// </summary>
		public static Reading Empty => new(null, false);

		/// <summary>
		/// A reading that cannot be relied on to order the file.
		/// </summary>
		public static Reading Ambiguous => new(null, true);

		public static Reading From(long? value) => value.HasValue ? new(value, false) : Empty;

		public static Reading From(int? value) => value.HasValue ? new(value.Value, false) : Empty;
	}
}
