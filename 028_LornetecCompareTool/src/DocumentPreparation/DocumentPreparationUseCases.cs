using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.MvvmWizard;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Represents an in-flight decryption operation.
/// </summary>
public sealed record MipDecryptInFlight(bool InFlight) : PreparationNotice;

/// <summary>
/// Describes a file that requires a password for preparation.
/// </summary>
public class PasswordRequirement
{
    /// <summary>
    /// The file to reopen once the user supplies a password.
    /// </summary>
    public IInputFile InputFile { get; }

    /// <summary>
    /// Separates older Office formats from newer ones. The exception aggregates on this flag.
    /// </summary>
    public bool IsOlderFile { get; }

    /// <summary>
    /// Used as-is in the exception message text.
    /// </summary>
    public string FileName { get; }

    public bool IsIncorrectPassword { get; }

    /// <summary>
    /// IsIncorrectPassword defaults to false, which marks a first-time request rather than a retry
    /// after a wrong password.
    /// </summary>
    public PasswordRequirement(
        IInputFile inputFile,
        bool isOlderFile,
        string fileName,
        bool isIncorrectPassword = false )
    {
        InputFile = inputFile;
        IsOlderFile = isOlderFile;
        FileName = fileName;
        IsIncorrectPassword = isIncorrectPassword;
    }
}

/// <summary>
/// Exception thrown when a file requires password to open for preparation.
/// </summary>
public class PreparationPasswordRequiredException : Exception
{
    /// <summary>
    /// List of files that require passwords with their metadata.
    /// </summary>
    public IReadOnlyList<PasswordRequirement> PasswordRequirements { get; }

    /// <summary>
    /// The first input file that requires a password.
    /// </summary>
    public IInputFile? InputFile => PasswordRequirements.Count > 0
        ? PasswordRequirements[ 0 ].InputFile
        : null;

    /// <summary>
    /// Whether the first file that requires a password is an older Office format file.
    /// </summary>
    public bool IsOlderFile => PasswordRequirements.Count > 0
        && PasswordRequirements[ 0 ].IsOlderFile;

    /// <summary>
    /// The filename of the first file that requires a password.
    /// </summary>
    public string FileName => PasswordRequirements.Count > 0
        ? PasswordRequirements[ 0 ].FileName
        : string.Empty;

    /// <summary>
    /// Whether the first file failed due to an incorrect password rather than a missing one.
    /// </summary>
    public bool IsIncorrectPassword => PasswordRequirements.Count > 0
        && PasswordRequirements[ 0 ].IsIncorrectPassword;

    /// <summary>
    /// Whether any requirement is for an older Office format file.
    /// </summary>
    public bool OlderNeedsPassword =>
        PasswordRequirements.Any( r => r.IsOlderFile );

    /// <summary>
    /// Whether any requirement is for a newer Office format file.
    /// </summary>
    public bool NewerNeedsPassword =>
        PasswordRequirements.Any( r => !r.IsOlderFile );

    /// <summary>
    /// The base constructor has to receive the finished message. BuildMessage is therefore static
    /// and runs before the property is assigned. The first-file shortcuts above fall back to null,
    /// false or an empty string when the list is empty, so an empty list never throws here.
    /// </summary>
    internal PreparationPasswordRequiredException(
        IReadOnlyList<PasswordRequirement> passwordRequirements,
        Exception? innerException = null )
        : base( BuildMessage( passwordRequirements ), innerException )
    {
        // The list is stored as given, so later changes to the caller's list show through these
        // properties.
        PasswordRequirements = passwordRequirements;
    }

    /// <summary>
    /// Builds the exception text from the requirement file names. One entry gives "Password
    /// required for a.docx". Two entries give "Passwords required for a.docx and b.docx". Every
    /// name is joined with " and ", so three files read "a and b and c". An empty list takes the
    /// plural branch and yields "Passwords required for " with no names.
    /// </summary>
    private static string BuildMessage( IEnumerable<PasswordRequirement> passwordRequirements )
    {
        // The sequence is materialised once, so the count check and the join read the same items.
        var list = passwordRequirements.ToList();
        if ( list.Count == 1 )
            return $"Password required for {list[ 0 ].FileName}";

        var names = string.Join( " and ",
            list.Select( r => r.FileName ) );
        return $"Passwords required for {names}";
    }
}

/// <summary>
/// Represents a successful preparation without any content.
/// </summary>
public record EmptyInitialResult : IPreparationResult;

/// <summary>
/// Success carrying only the checked path. ValidatedFileWithMetadata derives from it, so a match on
/// ValidatedFile also catches the metadata variant. Put the more specific pattern first.
/// </summary>
public record ValidatedFile( FilePath FilePath ) : IPreparationResult;

/// <summary>
/// Represents a successful validation of a compare file and include the
/// metadata that could be extracted from that compare file.
/// </summary>
/// <param name="FilePath">The compare file which was validated.</param>
/// <param name="Metadata">A dictionary containing any metadata that there is to obtain from the given file.</param>
/// <param name="PreparedPdfPath">An optional prepared PDF for the file, otherwise <c>null</c>.</param>
public record ValidatedFileWithMetadata(
    FilePath FilePath,
    Dictionary<MetadataKey, string> Metadata,
    FilePath? PreparedPdfPath = null ) : ValidatedFile( FilePath ), ICompareFile;

/// <summary>
/// Represents a successful file load.
/// </summary>
/// <param name="LocalFile">The file that was loaded.</param>
public record FileLoadedResult( LocalFile? LocalFile ) : IPreparationResult;

/// <summary>
/// Represents a successful file load that was decrypted on the way in by the MIP (Microsoft
/// Information Protection) SDK.
/// </summary>
/// <param name="LocalFile">The decrypted file's local path.</param>
/// <param name="DecryptedAs">The original encrypted file's filename.</param>
public record MipDecryptedResult( LocalFile? LocalFile, string DecryptedAs ) : FileLoadedResult( LocalFile );

/// <summary>
/// Represents a document preparation error, e.g. "File not found".
/// </summary>
/// <param name="Message">The error message.</param>
/// <param name="Exception">The exception that caused the error, if available.</param>
public record PreparationError( string Message, Exception? Exception = null ) : IPreparationResult;

/// <summary>
/// Exception thrown when an error occurs during preparation.
/// </summary>
public class PreparationException : Exception
{
	public PreparationException( string message, Exception? innerException = null )
		: base( message, innerException )
	{
	}
}

/// <summary>
/// Exception thrown when the user-provided password is incorrect for a password-protected file.
/// </summary>
public class PreparationPasswordIncorrectException : Exception
{
	/// <summary>
	/// The input file for which the password was incorrect.
	/// </summary>
	public IInputFile InputFile { get; }

	/// <summary>
	/// The message is fixed. Callers identify the file through InputFile, not through the text.
	/// </summary>
	public PreparationPasswordIncorrectException( IInputFile inputFile ) : base( "Password incorrect." )
	{
		InputFile = inputFile;
	}
}

/// <summary>
/// Represents a preparation error due to an invalid password.
/// </summary>
public record InvalidPasswordError : PreparationError
{
	/// <summary>
	/// The message is fixed and no inner exception is attached.
	/// </summary>
	public InvalidPasswordError() : base( "Invalid password" )
	{
	}
}

/// <summary>
/// Represents a preparation error due to Word being unavailable.
/// </summary>
public record WordUnavailableError : PreparationError
{
	/// <summary>
	/// The message is fixed and is worded to be shown to the user.
	/// </summary>
	public WordUnavailableError() : base( "Unable to locate Word for this comparison." )
	{
	}
}
