using System.Globalization;
using Lornetec.Culture;
using Lornetec.Office.Mip;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Maps a <see cref="MipPreparationError"/> to its localized text, so the same MIP error
/// yields the same wording wherever it is shown. Re-authenticate / transient cases are actionable.
/// </summary>
internal static class MipErrorText
{
    /// <summary>
    /// The MIP error's localized text. Falls back to <see cref="Messages.Error_FileProcessing"/>
    /// when it's a MIP error of an unrecognised kind.
    /// </summary>
    internal static string For(MipPreparationError error) => error switch
    {
        MipConsentRequiredError => Messages.Error_MipConsentRequired,
        MipWrongTenantError w => string.IsNullOrWhiteSpace(w.SignedInAs)
            ? Messages.Error_MipWrongTenant
            : string.Format(CultureInfo.CurrentCulture, Messages.Error_MipWrongTenant_Format, w.SignedInAs),
        // The MIP error class decides whether generic re-auth guidance is shown; an unclassified
        // failure also surfaces the first line of its detail.
        MipAuthRequiredError a => RefineUnclassified(Messages.Error_MipSignInRequired, a.Cause),
        MipAccessDeniedError d => DescribeAccessDenied(d),
        MipTransientError => Messages.Error_MipTransient,
        MipUnsupportedError => Messages.Error_MipUnsupported,
        _ => Messages.Error_FileProcessing,
    };

    /// <summary>
    /// For the unclassified sign-in case, appends the broker's actual reason (via
    /// <see cref="Lornetec.Office.Mip.MipAuthRequiredException.IsUnclassified"/>, so we
    /// reference none of the MIP auth-failure strings).
    /// </summary>
    private static string RefineUnclassified(string generic, Exception cause)
    {
        // Only an unclassified auth failure gets its detail appended; classified causes keep the
        // generic re-auth text.
        if (cause is not Lornetec.Office.Mip.MipAuthRequiredException { IsUnclassified: true })
        {
            return generic;
        }

        var detail = TakeFirstLine(cause.Message);
        // When the first line is empty, no trailing space is added.
        return detail.Length == 0 ? generic : generic + " " + detail;
    }

    private static string TakeFirstLine(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        var text = message.Trim();
        var cut = text.IndexOfAny(new[] { '\r', '\n' });
        var line = (cut >= 0 ? text[..cut] : text).TrimEnd();
        // Caps the line at 200 characters; a longer line keeps 199 characters, trimmed, plus an
        // ellipsis, so a 250-character line becomes at most 200.
        return line.Length <= 200 ? line : line[..199].TrimEnd() + "…";
    }

    private static string DescribeAccessDenied(MipAccessDeniedError a)
    {
        // Without an owner name there is nothing to format, so the plain message is used.
        if (string.IsNullOrWhiteSpace(a.Owner))
        {
            return Messages.Error_MipAccessDenied;
        }

        // CanView only chooses between the two formats; both take the owner as their single
        // argument.
        var format = a.CanView ? Messages.Error_MipAccessDeniedCanView_Format : Messages.Error_MipAccessDenied_Format;
        return string.Format(CultureInfo.CurrentCulture, format, a.Owner);
    }
}
