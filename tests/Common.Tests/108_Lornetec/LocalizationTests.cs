/*
 * Checks that every message meant to show contact details carries the "{{CONTACT_PLACEHORDER}}"
 * token, spelled as the code spells it. This includes the message built from an action name.
 */
using Xunit;
using L = Lornetec.Localization.Localization;

namespace Lornetec.Common.Tests;

public class LocalizationTests
{
    [Fact]
    public void ProcessNotRespondingMessage_NamesTheActionAndKeepsTheContactToken()
    {
        var message = L.ProcessNotRespondingErrorMsg("comparison viewer");

        Assert.StartsWith("Lornetec couldn’t launch the comparison viewer because", message);
        // The interpolated braces must produce the same double-brace token the constant messages carry.
        Assert.Contains("{{CONTACT_PLACEHORDER}}", message);
        // In an interpolated string "{{" gives a single brace. Three braces in a row would mean
        // the token came out with an extra brace.
        Assert.DoesNotContain("{{{", message);
    }

    [Fact]
    public void ContactMessages_ShareTheSubstitutionToken()
    {
        foreach (var message in new[] { L.UnknownErrorMsg, L.ExportToPdfErrorMsg, L.SaveLogsTooltip_Settings, L.TrialAlreadyBeenUsed_Activation })
        {
            Assert.Contains("{{CONTACT_PLACEHORDER}}", message);
        }
    }
}
