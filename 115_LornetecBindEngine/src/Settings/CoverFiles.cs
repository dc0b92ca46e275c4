using System.Text.Json;

using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

using log4net;

namespace Lornetec.Bind.Engine.Settings
{
	/// <summary>
	/// The Word covers the firm has attached ONCE (on Settings) and uses across every compare. Each
	/// is the file itself, stored and verified by SHA-256.
	///
	/// A cover is checked when it is attached; a refused cover is never stored.
	/// </summary>
	public sealed class CoverFiles
	{
		private readonly string root;
		private readonly Func<CancellationToken, Task<TemplateChecker?>> resolve;

		/// <summary>The most a cover file may be — 50 MB.</summary>
		public const long MaxBytes = 50L << 20;

		private static readonly ILog Log = LogManager.GetLogger(typeof(CoverFiles));

		public CoverFiles(string root, Func<CancellationToken, Task<TemplateChecker?>> checker)
		{
			this.root = root;
			resolve = checker;
		}

		/// <summary>
		/// Checks a Word cover AT attaching, at the paper the firm attaches it at: stored and true
		/// is a cover a compare then uses without a second thought; anything wrong is refused with
		/// the reason and nothing is stored.
		/// </summary>
		public async Task<CoverAttachResultDto> AttachAsync(
			string path, Types.PaperPolicySize paper, CancellationToken ct)
		{
			byte[] file;

			try
			{
				// FileInfo.Length throws FileNotFoundException, an IOException, for a missing
				// path, so that case is reported as unreadableFile; fileTooLarge is not caught
				// here.
				if (new FileInfo(path).Length > MaxBytes)
					throw new BindQueryException("fileTooLarge");

				file = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
			}
			catch (Exception e)
				when (e is IOException or UnauthorizedAccessException)
			{
				throw new BindQueryException("unreadableFile");
			}

			TemplateChecker? resolver;
			CheckedTemplate result;

			try
			{
				resolver = await resolve(ct).ConfigureAwait(false);
				result = await (resolver ?? throw new BindQueryException(
					"workerUnavailable")).Invoke(file, FrontMatterPaper.Of(paper), ct)
					.ConfigureAwait(false);
			}
			catch (Exception e) when (e is not BindQueryException
				and not OperationCanceledException)
			{
				Log.Warn("A Word cover could not be checked\n" + FailureCause.Of(e));

				throw new BindQueryException("workerUnavailable");
			}

			if (!result.Check.Accepted)
				return new CoverAttachResultNotOkDto
				{
					Problems = [.. result.Check.Refused.Select(i => new CoverProblemDto
					{
						Code = i.Code, Part = i.Part, Detail = i.Detail
					})]
				};

			// Hashed only after acceptance, so a refused cover never reaches disk.
			var sha = Sha256Hex.Of(file);

			Directory.CreateDirectory(root);
			// Attaching identical content again overwrites the same file.
			await File.WriteAllBytesAsync(Stored(sha), file, ct).ConfigureAwait(false);

			return new CoverAttachResultOkDto
			{
				Document = new TemplateSettingsDocument
				{
					Sha256 = sha, FileName = Path.GetFileName(path),
					Normal = result.Check.Normal is { } normal
						? new TemplateSettingsDocumentNormal
						{
							SizePt = normal.SizePt, Widths = normal.Widths
						}
						: null,
					CoverPages = result.Check.CoverPages,
					Fields = [.. result.Check.Fields.Select(FieldOf)]
				}
			};
		}

		/// <summary>
		/// The file is hashed again on every read, so a stored file whose bytes no longer match its
		/// name is treated as gone.
		/// </summary>
		public byte[]? Original(string sha) =>
			Load(sha) is { } file && string.Equals(Sha256Hex.Of(file), sha,
				StringComparison.OrdinalIgnoreCase)
				? file : null;

		/// <summary>
		/// The template to date, converted at <paramref name="paper"/>, or null when the
		/// cover is gone or no longer accepted.
		/// </summary>
		public async Task<byte[]?> TemplateAsync(
			string sha, Pdf.Assemble.PaperSize paper, CancellationToken ct)
		{
			var original = Original(sha);

			if (original is null)
				return null;

			// With no worker this throws InvalidOperationException, not the workerUnavailable that
			// attaching reports.
			var check = await (await resolve(ct).ConfigureAwait(false)
				?? throw new InvalidOperationException(
					"Word covers can't be checked without the workers")).Invoke(
				original, paper, ct).ConfigureAwait(false);

			if (!check.Check.Accepted)
				Log.Info($"Word cover {sha} refused at {paper}: "
					+ $"{FirmLibrary.Describe(check.Check.Refused)}");

			// Returns the bytes converted at this paper, not the original file.
			return check.Check.Accepted ? check.Stored : null;
		}

		/// <summary>A Settings-era cover parses as a structured field id wherever a compare parses one.</summary>
		internal static CoverFieldUse FieldOf(string id) => id switch
		{
			_ when id.StartsWith("field!:", StringComparison.Ordinal) => new CoverFieldUse
			{ Field = CoverFieldUseField.Field, Label = id["field!:".Length..], Required = true },
			_ when id.StartsWith("field:", StringComparison.Ordinal) => new CoverFieldUse
			{ Field = CoverFieldUseField.Field, Label = id["field:".Length..] },
			_ => JsonSerializer.Deserialize<CoverFieldUse>(
				new System.Text.Json.Nodes.JsonObject { ["field"] = id },
				BindJson.Options)!
		};

		/// <summary>
		/// Only a valid hash is turned into a file name.
		/// </summary>
		private byte[]? Load(string sha) =>
			Sha256Hex.IsValid(sha) && File.Exists(Stored(sha)) ? File.ReadAllBytes(Stored(sha)) : null;

		/// <summary>
		/// Lowercased so upper- and lower-case forms of one hash name the same file.
		/// </summary>
		private string Stored(string sha) => Path.Combine(root, sha.ToLowerInvariant() + ".docx");
	}
}
