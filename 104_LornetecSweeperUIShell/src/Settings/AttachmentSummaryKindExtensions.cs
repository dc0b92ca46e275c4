using System;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Boundary mapping between the local <see cref="AttachmentSummaryKind"/> enum and the
    /// cross-cutting WebHost DTO enum. Members correspond exactly by purpose
    /// (None/List/Table), so each direction is a total switch; an unknown value throws.
    /// </summary>
    internal static class AttachmentSummaryKindExtensions
    {
        /// <summary>Local enum to JSON DTO (value-save path).</summary>
        public static EAttachmentSummaryKind ToDto(this AttachmentSummaryKind value)
        {
            // Any value outside the three named members, such as an integer cast to the enum,
            // throws instead of mapping to a default.
            return value switch
            {
                AttachmentSummaryKind.None => EAttachmentSummaryKind.None,
                AttachmentSummaryKind.List => EAttachmentSummaryKind.List,
                AttachmentSummaryKind.Table => EAttachmentSummaryKind.Table,
                _ => throw new ArgumentOutOfRangeException(nameof(value)),
            };
        }

        /// <summary>
        /// JSON DTO to local enum (load path).
        /// </summary>
        public static AttachmentSummaryKind FromDto(this EAttachmentSummaryKind value)
        {
            // A new DTO member without a case here throws on load, so both enums must gain members
            // together.
            return value switch
            {
                EAttachmentSummaryKind.None => AttachmentSummaryKind.None,
                EAttachmentSummaryKind.List => AttachmentSummaryKind.List,
                EAttachmentSummaryKind.Table => AttachmentSummaryKind.Table,
                _ => throw new ArgumentOutOfRangeException(nameof(value)),
            };
        }
    }
}
