namespace Lornetec.Settings;

/// <summary>
/// Replaces sensitive entries in a settings-snapshot dictionary with a
/// placeholder so the bundle is reproducible (which keys were configured) but not leaky
/// (what the secrets were).
/// </summary>
public static class SettingsRedactor
{
    /// <summary>Replacement string carried in the redacted bundle.</summary>
    public const string Placeholder = "<redacted>";

    // Key-suffix list. Deliberately excludes a bare "ID", so a non-secret
    // organization id stays in the bundle while LicenseKey, ProductKey, ApiKey etc.
    // are caught. "Url" is included because URL values can carry embedded
    // credentials; a false redact of a harmless URL is preferable to a leak.
    private static readonly string[] SensitiveSuffixes =
    {
        "LicenseKey",
        "ProductKey",
        "ApiKey",
        "Token",
        "Password",
        "Secret",
        "Url",
    };

    // Whole-key matches that carry PII without matching the suffix list above.
    // Match is whole-key (case-insensitive).
    private static readonly HashSet<string> SensitiveExactKeys = new(
        StringComparer.OrdinalIgnoreCase
    )
    {
        "Username",
        "UserName",
        "Email",
        "EmailAddress",
    };

    // Secret-ish words matched against the delimiter-separated tokens of an
    // environment-variable name (case-insensitive).
    private static readonly HashSet<string> SensitiveEnvTokens = new(
        StringComparer.OrdinalIgnoreCase
    )
    {
        "KEY",
        "APIKEY",
        "TOKEN",
        "SECRET",
        "PASSWORD",
        "PWD",
        "PASS",
        "CREDENTIAL",
        "CREDENTIALS",
        "AUTH",
        "AUTHORIZATION",
        "PRIVATE",
    };

    private static readonly char[] EnvVarNameSeparators = { '_', '-', '.' };

    /// <summary>True if <paramref name="key"/> should have its value redacted.</summary>
    public static bool IsSensitive(string key)
    {
        // Exact names are checked first because they match none of the suffixes.
        if (SensitiveExactKeys.Contains(key))
        {
            return true;
        }

        foreach (string suffix in SensitiveSuffixes)
        {
            // Suffix match, so "DownloadUrl" and "AuthToken" are caught, and so is any key merely
            // ending in these letters.
            if (key.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matcher for environment-variable names: the name is split on '_', '-' and '.'
    /// and flagged when any token is a secret-ish word. Separate from
    /// <see cref="IsSensitive"/>, whose suffix matching doesn't fit env-var naming.
    /// </summary>
    public static bool IsSensitiveEnvVarName(string name)
    {
        // Null or empty names are treated as not sensitive and never reach Split.
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        string[] tokens = name.Split(
            EnvVarNameSeparators,
            StringSplitOptions.RemoveEmptyEntries
        );
        foreach (string token in tokens)
        {
            if (SensitiveEnvTokens.Contains(token))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Recursively walks a settings-snapshot dictionary and returns a copy with sensitive
    /// values replaced by <see cref="Placeholder"/>. Nested groups are redacted independently.
    /// </summary>
    public static IDictionary<string, object?> Redact(IDictionary<string, object?> dict)
    {
        var redacted = new Dictionary<string, object?>(dict.Count);
        foreach (var (key, value) in dict)
        {
            // Nested groups are rebuilt even under a sensitive key, so only their own leaf entries
            // are masked.
            if (value is IDictionary<string, object?> nested)
            {
                redacted[key] = Redact(nested);
            }
            else if (IsSensitive(key) && value is not null)
            {
                redacted[key] = Placeholder;
            }
            else
            {
                redacted[key] = value;
            }
        }

        return redacted;
    }
}
