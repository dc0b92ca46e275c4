using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Lornetec.DesktopCommunicationUtils.Messages;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Compare.Config;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Request for a side-by-side view of a redline
/// </summary>
[DataContract]
[Serializable]
public record RedlineSideBySideRequest : RequestBase
{

    /// <summary>
    /// The positional parameter is named ContextId and is passed to the base; Deconstruct below
    /// hands back the same value.
    /// </summary>
    public RedlineSideBySideRequest(DesktopCommunicationUtils.ContextId ContextId) : base(ContextId)
    {
    }

    /// <summary>
    /// Gets the actual runtime type of this object, particularly when
    /// serialized and deserialized by a serialization library like Json.NET.
    /// </summary>
    protected override Type EqualityContract => typeof(RedlineSideBySideRequest);


	/// <summary>
	/// Path to a revision file containing a comparison of LeftSourcePath and RightSourcePath
	/// </summary>
	[DataMember]
	public required FilePath RevisionFilePath { get; init; }

	/// <summary>
	/// File path to the left version for the comparison
    /// This is the unmodified source file.
	/// </summary>
	[DataMember]
	public required FilePath LeftSourcePath { get; init; }


	/// <summary>
	/// File path to the right version for the comparison
    /// This is the unmodified source file.
	/// </summary>
	[DataMember]
	public required FilePath RightSourcePath { get; init; }


	/// <summary>
	/// Path to a change list two word files that we want to compare
	/// </summary>
	[DataMember]
	public required FilePath ChangeListPath { get; init; }


	/// <summary>
	/// Path to the token provenance data
	/// </summary>
	[DataMember]
	public FilePath? TokenProvenancePath { get; init; }


    /// <summary>
    /// Comment options for the comparison
    /// </summary>
    [DataMember]
    public CommentOptions CommentOptions { get; init; }


    /// <summary>
    /// Path to the left pdf file to be converted
    /// </summary>
    [DataMember]
    public FilePath? LeftPdfFilePath { get; init; }


    /// <summary>
    /// Path to the right pdf file to be converted
    /// </summary>
    [DataMember]
    public FilePath? RightPdfFilePath { get; init; }


    /// <summary>
    /// Path to the Left Rendered Pdf with revision bars
    /// </summary>
    [DataMember]
    public FilePath? LeftRenderedPdfFilePath { get; init; }


    /// <summary>
    /// Path to the Right Rendered Pdf with revision bars
    /// </summary>
    [DataMember]
    public FilePath? RightRenderedPdfFilePath { get; init; }


    /// <summary>
    /// Add comments to the html instead of the Js for bubbles
    /// </summary>
    [DataMember]
    public bool ShowComments { get; init; }


    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
        // Produces the default record text form, "RedlineSideBySideRequest { ... }", around the
        // member list.
        var sb = new StringBuilder();
        sb.Append(nameof(RedlineSideBySideRequest));
        sb.Append($" {{ ");
        // PrintMembers here always returns true, so the space before the closing brace is always
        // written.
        if (PrintMembers(sb))
            sb.Append(" ");
        sb.Append("}");
        return sb.ToString();
    }

    /// <summary>
    /// Appends the members of the current type to the provided <see cref="StringBuilder"/>.
    /// </summary>
    /// <param name="builder">The <see cref="StringBuilder"/> to which the members are appended.</param>
    /// <returns><see langword="true"/> if there are members that have been appended to the builder; otherwise, <see langword="false"/>.</returns>
    protected override bool PrintMembers(StringBuilder builder)
    {
        // Inherited members print first. The comma follows only when the base wrote something.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append(nameof(RevisionFilePath));
        builder.Append(" = ");
        builder.Append(RevisionFilePath);
        builder.Append(", ");
        builder.Append(nameof(LeftSourcePath));
        builder.Append(" = ");
        builder.Append(LeftSourcePath);
        builder.Append(", ");
        builder.Append(nameof(RightSourcePath));
        builder.Append(" = ");
        builder.Append(RightSourcePath);
        builder.Append(", ");
        builder.Append(nameof(ChangeListPath));
        builder.Append(" = ");
        builder.Append(ChangeListPath);
        builder.Append(", ");
        // Optional paths that are null print nothing after " = ".
        builder.Append(nameof(TokenProvenancePath));
        builder.Append(" = ");
        builder.Append(TokenProvenancePath);
        builder.Append(", ");
        builder.Append(nameof(CommentOptions));
        builder.Append(" = ");
        builder.Append(this.CommentOptions.ToString());
        builder.Append(", ");
        builder.Append(nameof(LeftPdfFilePath));
        builder.Append(" = ");
        builder.Append(LeftPdfFilePath);
        builder.Append(", ");
        builder.Append(nameof(RightPdfFilePath));
        builder.Append(" = ");
        builder.Append(RightPdfFilePath);
        builder.Append(", ");
        builder.Append(nameof(LeftRenderedPdfFilePath));
        builder.Append(" = ");
        builder.Append(LeftRenderedPdfFilePath);
        builder.Append(", ");
        builder.Append(nameof(RightRenderedPdfFilePath));
        builder.Append(" = ");
        builder.Append(RightRenderedPdfFilePath);
        builder.Append(", ");
        builder.Append(nameof(ShowComments));
        builder.Append(" = ");
        // A bool prints as True or False.
        builder.Append(this.ShowComments);
        // Always true because every member is written unconditionally.
        return true;
    }

    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
    public override int GetHashCode()
    {
        // unchecked keeps the multiply-add wrapping on overflow instead of throwing under checked
        // arithmetic.
        unchecked
        {
            // This must cover the same members and comparers as Equals, so records that compare
            // equal also hash equal.
            var hashCode = base.GetHashCode();
            // The nullable comparer is used for the required paths as well, matching Equals. A
            // null value contributes 0.
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(RevisionFilePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(LeftSourcePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(RightSourcePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(ChangeListPath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(TokenProvenancePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<CommentOptions>.Default.GetHashCode(CommentOptions);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(LeftPdfFilePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(RightPdfFilePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(LeftRenderedPdfFilePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(RightRenderedPdfFilePath);
            // A bool hashes as 1 or 0. For example, with a running value of 2 and true: 2 *
            // -1521134295 + 1 = -3042268589, which wraps to 1252698707.
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(ShowComments);
            return hashCode;
        }
    }
                                                    
    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns><c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.</returns>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
    public virtual bool Equals(RedlineSideBySideRequest? other)
        => ReferenceEquals(this, other) ||
            base.Equals(other) &&
            EqualityComparer<FilePath?>.Default.Equals(RevisionFilePath, other.RevisionFilePath) &&
            EqualityComparer<FilePath?>.Default.Equals(LeftSourcePath, other.LeftSourcePath) &&
            EqualityComparer<FilePath?>.Default.Equals(RightSourcePath, other.RightSourcePath) &&
            EqualityComparer<FilePath?>.Default.Equals(ChangeListPath, other.ChangeListPath) &&
            EqualityComparer<FilePath?>.Default.Equals(TokenProvenancePath, other.TokenProvenancePath) &&
            EqualityComparer<CommentOptions>.Default.Equals(CommentOptions, other.CommentOptions) &&
            EqualityComparer<FilePath?>.Default.Equals(LeftPdfFilePath, other.LeftPdfFilePath) &&
            EqualityComparer<FilePath?>.Default.Equals(RightPdfFilePath, other.RightPdfFilePath) &&
            EqualityComparer<FilePath?>.Default.Equals(LeftRenderedPdfFilePath, other.LeftRenderedPdfFilePath) &&
            EqualityComparer<FilePath?>.Default.Equals(RightRenderedPdfFilePath, other.RightRenderedPdfFilePath) &&
            EqualityComparer<bool>.Default.Equals(ShowComments, other.ShowComments);

    /// <summary>
    /// Deconstructs the current object.
    /// </summary>
    /// <param name="ContextId">The value of the <see cref="DesktopCommunicationUtils.ContextId"/> property of the current object.</param>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
    public void Deconstruct(out DesktopCommunicationUtils.ContextId ContextId)
    {
        // Only ContextId is deconstructed, matching the single positional parameter. The init
        // properties are not part of it.
        ContextId = this.ContextId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RedlineSideBySideRequest"/> record.
    /// </summary>
    /// <param name="original">The original record used for copy initialization.</param>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    protected RedlineSideBySideRequest(RedlineSideBySideRequest original) : base(original)
    {
        // This copy constructor backs with-expressions. SetsRequiredMembers lets it satisfy the
        // required properties without an object initializer. Every property must be copied here,
        // or a with-copy resets it to its default.
        RevisionFilePath = original.RevisionFilePath;
        LeftSourcePath = original.LeftSourcePath;
        RightSourcePath = original.RightSourcePath;
        ChangeListPath = original.ChangeListPath;
        TokenProvenancePath = original.TokenProvenancePath;
        CommentOptions = original.CommentOptions;
        LeftPdfFilePath = original.LeftPdfFilePath;
        RightPdfFilePath = original.RightPdfFilePath;
        LeftRenderedPdfFilePath = original.LeftRenderedPdfFilePath;
        RightRenderedPdfFilePath = original.RightRenderedPdfFilePath;
        ShowComments = original.ShowComments;
    }
}
