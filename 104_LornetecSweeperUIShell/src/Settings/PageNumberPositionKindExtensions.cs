using System;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Boundary mapping between the local <see cref="PageNumberPositionKind"/> enum and the
    /// WebHost DTO enum. Mirrors <see cref="AttachmentSummaryKindExtensions"/>.
    /// </summary>
    internal static class PageNumberPositionKindExtensions
    {
        /// <summary>Local enum to JSON DTO (value-save path).</summary>
        public static EPageNumberPosition ToDto(this PageNumberPositionKind value)
        {
            // Unrecognised positions throw rather than falling back to Right.
            return value switch
            {
                PageNumberPositionKind.Left => EPageNumberPosition.Left,
                PageNumberPositionKind.Center => EPageNumberPosition.Center,
                PageNumberPositionKind.Right => EPageNumberPosition.Right,
                _ => throw new ArgumentOutOfRangeException(nameof(value)),
            };
        }

        /// <summary>
        /// JSON DTO to local enum (load path).
        /// </summary>
        public static PageNumberPositionKind FromDto(this EPageNumberPosition value)
        {
            // Adding a DTO member requires a matching arm here, otherwise loading it throws.
            return value switch
            {
                EPageNumberPosition.Left => PageNumberPositionKind.Left,
                EPageNumberPosition.Center => PageNumberPositionKind.Center,
                EPageNumberPosition.Right => PageNumberPositionKind.Right,
                _ => throw new ArgumentOutOfRangeException(nameof(value)),
            };
        }
    }
}
