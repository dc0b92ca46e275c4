/*
 * Wraps a local file path as an input file whose source is Local, taking its display name from the
 * path's file name once, in the constructor. Equality, hashing, string formatting and cloning are
 * written out by hand over the two stored fields. The IInputFile-level Equals compares only the
 * resource path, while the typed Equals compares the type, the path and the display name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

#nullable disable

namespace Lornetec.Dms.SharePoint.Adapters;

/// <summary>
/// Describes a locally synced SharePoint file.
/// </summary>
public sealed class SharePointLocalFileDescriptor : IInputFile, IEquatable<SharePointLocalFileDescriptor>
{
	private readonly string _localPath;
	/// <summary>
	/// Set from the path in the constructor and copied as is by the private copy constructor, so it
	/// always matches _localPath.
	/// </summary>
	private readonly FileName _displayFileName;

	/// <inheritdoc />
	public SharePointLocalFileDescriptor(string localPath)
	{
		_localPath = localPath;
		var filePath = (FilePath)localPath;
		_displayFileName = filePath.Name;
	}

	/// <inheritdoc />
	public string ResourcePath => _localPath;

	/// <inheritdoc />
	public FileName OriginalFileName => _displayFileName;

	/// <inheritdoc />
	public FileSource Source => FileSource.Local;

	/// <inheritdoc />
	public FileName DisplayFileName => OriginalFileName;

	/// <inheritdoc />
	public bool Equals(IInputFile? other)
	{
		// Plain string == is ordinal and case-sensitive, so any IInputFile with the same path is
		// equal whatever its type, while "C:\a.docx" and "c:\a.docx" are not.
		return other is not null
		       && ResourcePath == other.ResourcePath;
	}

	/// <inheritdoc />
	public override string ToString()
	{
		var stringBuilder = new StringBuilder();

		stringBuilder.Append($"{nameof(SharePointLocalFileDescriptor)}")
			.Append(" { ");

		// PrintMembers always returns true, so the output has the form
		// "SharePointLocalFileDescriptor { ResourcePath = ..., ... }" with a space before the
		// closing brace.
		if (PrintMembers(stringBuilder))
		{
			stringBuilder.Append(' ');
		}

		stringBuilder.Append('}');

		return stringBuilder.ToString();
	}

	private bool PrintMembers(StringBuilder stringBuilder)
	{
		// Throws InsufficientExecutionStackException instead of overflowing the stack if
		// formatting recurses too deeply.
		RuntimeHelpers.EnsureSufficientExecutionStack();

		stringBuilder
			.Append("ResourcePath = ").Append(ResourcePath)
			.Append(", OriginalFileName = ").Append(OriginalFileName)
			.Append(", Source = ").Append(Source)
			.Append(", DisplayFileName = ").Append(DisplayFileName);

		return true;
	}

	/// <inheritdoc />
	public static bool operator !=(SharePointLocalFileDescriptor? left, SharePointLocalFileDescriptor? right)
	{
		return !(left == right);
	}

	/// <inheritdoc />
	public static bool operator ==(SharePointLocalFileDescriptor? left, SharePointLocalFileDescriptor? right)
	{
		// The reference check makes two nulls equal; a null left with a non-null right gives false
		// without calling Equals.
		return ReferenceEquals(left, right)
		       || !(left is null) && left.Equals(right);
	}

	/// <inheritdoc />
	[SuppressMessage("Roslynator", "RCS1421:Use method chaining.")]
	public override int GetHashCode()
	{
		// Hashes the same three values the typed Equals compares, so equal descriptors give equal
		// hashes.
		return ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
		         + EqualityComparer<string>.Default.GetHashCode(_localPath)) * -1521134295
		        + EqualityComparer<FileName>.Default.GetHashCode(_displayFileName));
	}

	/// <inheritdoc />
	public override bool Equals(object? obj)
	{
		return Equals(obj as SharePointLocalFileDescriptor);
	}

	/// <inheritdoc />
	public bool Equals(SharePointLocalFileDescriptor? other)
	{
		// The display name always comes from the path, so comparing it adds nothing beyond the
		// path comparison for instances built here.
		return ReferenceEquals(this, other)
		       || other is not null
		       && EqualityContract == other.EqualityContract
		       && EqualityComparer<string>.Default.Equals(_localPath, other._localPath)
		       && EqualityComparer<FileName>.Default.Equals(_displayFileName, other._displayFileName);
	}

	public SharePointLocalFileDescriptor Clone()
	{
		return new SharePointLocalFileDescriptor(this);
	}

	/// <summary>
	/// Copies both fields directly and does not parse the path again, unlike the public
	/// constructor.
	/// </summary>
	private SharePointLocalFileDescriptor(SharePointLocalFileDescriptor original)
	{
		_localPath = original._localPath;
		_displayFileName = original._displayFileName;
	}

	/// <summary>
	/// Always this sealed type, so the contract check passes for every non-null argument.
	/// </summary>
	private Type EqualityContract
	{
		get => typeof(SharePointLocalFileDescriptor);
	}
}
