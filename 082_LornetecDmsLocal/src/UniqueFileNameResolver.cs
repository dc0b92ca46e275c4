using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;


namespace Lornetec.Dms.Local
{
	public static class UniqueFileNameResolver
	{
		/// <summary>
		///  A sequence of new <see cref="ExportTarget"/> whose <see cref="ExportTarget.ExportName"/> properties are guaranteed to be
		///  unique amongst the <paramref name="targets"/> themselves and are capped at 255 characters.
		/// </summary>
		public static IEnumerable<ExportTarget> ResolveExportTargets(IEnumerable<ExportTarget> targets)
		{
			// Names clash regardless of case, as they do on Windows.
			HashSet<FileName> seenFileNames = new(FileNameComparer.IgnoreCase);

			// The extension always comes from the source, so a rename never changes the file type.
			foreach (ExportTarget target in targets.Select(f => f with {ExportName = f.ExportName with {Extension = f.Source.Extension}}))
			{
				// Determining the "windows friendly" filename first will result in fewer iterations benefiting large batches.
				FilePath truncated = ((FilePath)target.ExportName.ToWindowsFriendlyFilename().ToString()).TrimToLength(seenFileNames, 255);

				// The name is recorded before yielding so later targets in the same pass avoid it.
				// The results are lazy, so each enumeration starts from an empty set.
				_ = seenFileNames.Add(truncated.Name);

				yield return target with {ExportName = truncated.Name};
			}
		}

		/// <summary>
		///  A sequence of new <see cref="ExportTarget"/> whose <see cref="ExportTarget.ExportName"/> properties are guaranteed to be
		///  unique within the full scope of the output directory. Any filename that already exists within the
		///  <paramref name="destination"/> directory will be deconflicted with the lowest free numerical suffix.
		///  Unlike <see cref="ResolveExportTargets(IEnumerable{ExportTarget})"/> it also takes the files already present in the
		///  <paramref name="destination"/> directory into account, while still ensuring that all filenames are unique amongst
		///  the <paramref name="targets"/> themselves.
		/// </summary>
		public static IEnumerable<ExportTarget> ResolveExportTargets(IEnumerable<ExportTarget> targets, Directory destination)
		{
			HashSet<FileName> seenFileNames = new(FileNameComparer.IgnoreCase);
			// Files already in the folder count as taken. Only the top level is read, because
			// exports land there.
			seenFileNames.AddRange(destination.Glob("*.*", SearchOptions.TopDirectoryOnly).Select(f => f.Name));

			foreach (ExportTarget target in targets.Select(f => f with {ExportName = f.ExportName with {Extension = f.Source.Extension}}))
			{
				// Determining the "windows friendly" filename first will result in fewer iterations benefiting large batches.
				FileName filename = target.ExportName.ToWindowsFriendlyFilename();

				// Here the 255 limit covers the whole path, including the destination folder, not
				// just the file name.
				FilePath unique = (destination / filename).TrimToLength(seenFileNames, 255);

				//...we need to ensure this new value will not collide with any of the iterated sequence before we capture the intended value.
				_ = seenFileNames.Add(unique.Name);

				yield return target with {ExportName = unique.Name};
			}
		}

		private static FilePath TrimToLength(this FilePath source, HashSet<FileName> seenFileNames, int length)
		{
			while (true)
			{
				FilePath truncated = source.TrimToLength(length);
				int index = seenFileNames.NextConflictingIndex(truncated.Name);

				// An index of 0 means the trimmed name itself is free and needs no suffix.
				if (index == default)
				{
					return truncated;
				}
				else
				{
					FileName conflictingFileName = truncated.Name.NameWithSuffix(index);
					FilePath path = source.WithFileName(conflictingFileName);

					if (path.Length <= length)
					{
						return path;
					}

					// The suffixed name overflowed the limit, so the budget shrinks by the
					// overflow and the name is trimmed again. For example, a 255-character path
					// plus " - (1)" gives 261, so the next pass trims to 249. The index is then
					// searched again because the shorter name may clash differently.
					length -= path.Length - truncated.Length;
				}
			}
		}

		private static int NextConflictingIndex(this HashSet<FileName> seenFileNames, FileName name)
		{
			int result = default;
			FileName others = name;

			// Counts up from 1, so the result is the lowest free suffix number.
			while (seenFileNames.Contains(others))
			{
				others = name.NameWithSuffix(++result);
			}

			return result;
		}

		private static FileName NameWithSuffix(this FileName fileName, int index) => fileName.WithSuffix($" - ({index})");
	}
}
