using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Settings;

/// <summary>
/// Process-wide override source, loaded once from an exported JSON file.
/// </summary>
public static class SettingsOverrideProvider
{
    /// <summary>
    /// Logger named after the declaring type, so log output can be filtered to this class.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(
        MethodBase.GetCurrentMethod()!.DeclaringType!
    );

    /// <summary>(NamespaceName, KeyName) — case-insensitive tuple key.</summary>
    private sealed class OverrideKeyComparer : IEqualityComparer<(string Ns, string Key)>
    {
        /// <summary>
        /// Namespace and key compare without regard to case, so "Antares\Archive"/"X" and
        /// "antares\archive"/"x" name the same override.
        /// </summary>
        public bool Equals((string Ns, string Key) x, (string Ns, string Key) y) =>
            string.Equals(x.Ns, y.Ns, StringComparison.OrdinalIgnoreCase)
            && string.Equals(x.Key, y.Key, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null parts hash like empty strings, so hashing never throws on a null member.
        /// </summary>
        public int GetHashCode((string Ns, string Key) obj) =>
            HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Ns ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key ?? string.Empty)
            );
    }

    private static readonly OverrideKeyComparer Comparer = new();

    private static readonly ConcurrentDictionary<(string, string), JToken> Values = new(
        Comparer
    );

    // Per-key one-shot latch for the cross-version-coercion INFO log.
    private static readonly ConcurrentDictionary<(string, string), byte> LoggedCoercions = new(
        Comparer
    );

    // Per-key latch for writes suppressed through IsManagedRestricted, so callers
    // log each suppression only once.
    private static readonly ConcurrentDictionary<(string, string), byte> LoggedSuppressions = new(
        Comparer
    );

    // Per-key one-shot latch for the wrong-type WARN log.
    private static readonly ConcurrentDictionary<(string, string), byte> LoggedTypeMismatches =
        new(Comparer);

    // Keys the source machine listed as policy-enforced (root-level "Enforced" array).
    private static readonly HashSet<(string, string)> Enforced = new(Comparer);

    // Tracks (Ns, Key) reads that consumed an override. The diff against the full
    // override bag at shutdown is the "unused overrides" report — typos, stale keys
    // from older exports, and product renames all land here.
    private static readonly ConcurrentDictionary<(string, string), byte> Touched = new(
        Comparer
    );

    /// <summary>
    /// Volatile so a reader on another thread that sees true also sees the Values and Enforced
    /// entries written before it was set.
    /// </summary>
    private static volatile bool _isLoaded;

    public static bool IsLoaded => _isLoaded;

    public static string? LoadedFromPath { get; private set; }

    /// <summary>
    /// One-shot loader. Throws if already loaded, if the file is missing, or if it is not
    /// a JSON object.
    /// <paramref name="policy"/> brings the product's ignore-list (silent dropping at parse) and
    /// its force-off list.
    /// </summary>
    public static void Load(string jsonPath, SettingsOverridePolicy? policy = null)
    {
        policy ??= SettingsOverridePolicy.Empty;

        // Built before the loaded check, so a null or bad policy list fails even when the provider
        // is already loaded.
        var ignored = new HashSet<(string, string)>(policy.Ignored, Comparer);
        // This check and the flag set at the end are not atomic, so two concurrent first calls can
        // both pass it.
        if (_isLoaded)
            throw new InvalidOperationException("SettingsOverrideProvider already loaded.");

        // The full path is used for both the missing-file message and LoadedFromPath, so a
        // relative argument is reported as resolved.
        string explicitFile = Path.GetFullPath(jsonPath);
        if (!File.Exists(explicitFile))
            throw new FileNotFoundException(
                $"Settings override file not found: {explicitFile}",
                explicitFile
            );

        string text = File.ReadAllText(explicitFile);
        JToken root;
        try
        {
            using var reader = new JsonTextReader(new StringReader(text))
            {
                DateParseHandling = DateParseHandling.None,
            };
            root = JToken.ReadFrom(reader);
            // Reading on to the end makes the reader refuse any text after the value other than a
            // comment, as JToken.Parse does.
            while (reader.Read())
            {
            }
        }
        catch (JsonReaderException ex)
        {
            // Parse failures are rethrown as InvalidDataException so callers handle bad content
            // with one exception type, alongside the non-object check below.
            throw new InvalidDataException(
                $"Settings override file is not valid JSON: {ex.Message}",
                ex
            );
        }

        if (root.Type != JTokenType.Object)
        {
            throw new InvalidDataException(
                "Settings override root must be a JSON object."
            );
        }

        // The export wraps the namespace bags with sibling metadata keys; each root key is:
        //   (a) a JSON object → namespace bag whose children are key→value overrides; or
        //   (b) "Enforced" → list of policy-enforced keys on the source machine; or
        //   (c) "LicenseProductName" → metadata naming the source's product so the
        //       operator can verify they're loading the right file.
        // Anything else is warned about and ignored — not an override.
        foreach (JProperty rootProp in ((JObject)root).Properties())
        {
            // Any object-valued root entry counts as a namespace, including one named "Enforced"
            // or "LicenseProductName".
            if (rootProp.Value.Type == JTokenType.Object)
            {
                foreach (JProperty child in ((JObject)rootProp.Value).Properties())
                {
                    var key = (rootProp.Name, child.Name);
                    // An ignored key never enters Values, so it is neither read nor reported as
                    // unused at shutdown.
                    if (ignored.Contains(key))
                    {
                        Log.Warn(
                            $"Settings override '{rootProp.Name}\\{child.Name}' is on the "
                                + "product's ignore list — dropped."
                        );
                        continue;
                    }

                    // A redacted bundle loaded back would otherwise apply the placeholder
                    // as a real value. The original value can't be recovered, so the
                    // entry is skipped.
                    if (
                        child.Value.Type == JTokenType.String
                        && string.Equals(
                            child.Value.Value<string>(),
                            SettingsRedactor.Placeholder,
                            StringComparison.Ordinal
                        )
                    )
                    {
                        Log.Warn(
                            $"Settings override '{rootProp.Name}\\{child.Name}' "
                                + "holds the redactor placeholder — dropped "
                                + "(replay of redacted bundle)."
                        );
                        continue;
                    }

                    // Indexer assignment, not TryAdd: if two root names differ only in case, the
                    // later entry wins.
                    Values[key] = child.Value;
                }

                continue;
            }

            // Only a string value counts as metadata here; a non-string value with this name falls
            // through to the warning below.
            if (
                string.Equals(
                    rootProp.Name,
                    "LicenseProductName",
                    StringComparison.OrdinalIgnoreCase
                )
                && rootProp.Value.Type == JTokenType.String
            )
            {
                Log.Info(
                    $"Settings override JSON was exported under license product "
                        + $"'{rootProp.Value.Value<string>()}'."
                );
                continue;
            }

            if (
                string.Equals(rootProp.Name, "Enforced", StringComparison.OrdinalIgnoreCase)
                && rootProp.Value.Type == JTokenType.Array
            )
            {
                // Non-string and blank entries are skipped silently; only a badly shaped string
                // gets a warning.
                foreach (JToken entry in (JArray)rootProp.Value)
                {
                    if (entry.Type != JTokenType.String)
                        continue;

                    string? raw = entry.Value<string>();
                    if (string.IsNullOrWhiteSpace(raw))
                        continue;

                    // Splits at the last backslash, so "Antares\Archive\Allow" becomes namespace
                    // "Antares\Archive" and key "Allow". No separator, a leading separator or a
                    // trailing separator is rejected.
                    int sepIndex = raw.LastIndexOf('\\');
                    if (sepIndex <= 0 || sepIndex == raw.Length - 1)
                    {
                        Log.Warn(
                            $"Settings override Enforced entry '{raw}' is not "
                                + $"'Namespace\\Key' — skipped."
                        );
                        continue;
                    }

                    Enforced.Add((raw[..sepIndex], raw[(sepIndex + 1)..]));
                }

                // The count is taken across all "Enforced" arrays seen so far, not just this one.
                Log.Info(
                    $"Settings override marks {Enforced.Count} key(s) as "
                        + "Group-Policy-enforced on the source machine."
                );
                continue;
            }

            // Arrays and mistyped metadata also arrive here, though the message calls them
            // scalars.
            Log.Warn(
                $"Settings override root-level entry '{rootProp.Name}' is a scalar — "
                    + "ignored (not a known namespace)."
            );
        }

        // Force-off pass: every product-listed (Ns, Key) pair the file doesn't
        // already carry is pinned to false.
        foreach (var pair in policy.ForceOff)
        {
            // TryAdd leaves any value the file set untouched; a ForceOff pair that is also ignored
            // is still added here.
            if (Values.TryAdd(pair, new JValue(false)))
            {
                Log.Info(
                    $"Override mode: forcing {pair.Item1}\\{pair.Item2}=false per "
                        + "product policy."
                );
            }
        }

        // The path is stored before the flag is set, so a reader that sees IsLoaded also sees
        // LoadedFromPath.
        LoadedFromPath = explicitFile;
        _isLoaded = true;

        // The count includes force-off entries added by the policy.
        Log.Info($"Loaded {Values.Count} setting overrides from {explicitFile}");
    }

    public static bool TryGetBool(
        string settingNamespace,
        string key,
        out bool value
    )
    {
        if (!TryGetRaw(settingNamespace, key, out JToken? token))
        {
            value = default;
            return false;
        }

        // A read counts as Touched even when the value is then rejected as the wrong type, so a
        // mistyped override is not listed as unused.
        if (token.Type == JTokenType.Boolean)
        {
            value = token.Value<bool>();
            return true;
        }

        // Cross-version compat: accept "true"/"false" written as strings.
        if (
            token.Type == JTokenType.String
            && bool.TryParse(token.Value<string>(), out bool parsed)
        )
        {
            LogCoercionOnce(settingNamespace, key, expectedType: "bool", actual: token.Type);
            value = parsed;
            return true;
        }

        // Cross-version compat: accept 0/1 written as integers.
        if (token.Type == JTokenType.Integer)
        {
            // Read as long so a large integer is not mistaken for 0 or 1; any other number falls
            // to the mismatch warning.
            long icanRawInt = token.Value<long>();
            if (icanRawInt == 0L || icanRawInt == 1L)
            {
                LogCoercionOnce(settingNamespace, key, expectedType: "bool", actual: token.Type);
                value = icanRawInt == 1L;
                return true;
            }
        }

        LogTypeMismatchOnce(settingNamespace, key, expectedType: "bool", actual: token.Type);
        value = default;
        return false;
    }

    public static bool TryGetInt(
        string settingNamespace,
        string key,
        out int value
    )
    {
        if (!TryGetRaw(settingNamespace, key, out JToken? token))
        {
            value = default;
            return false;
        }

        if (token.Type == JTokenType.Integer)
        {
            try
            {
                // Value<int> throws OverflowException for a JSON integer outside the int32 range,
                // such as 3000000000.
                value = token.Value<int>();
                return true;
            }
            catch (OverflowException)
            {
                // A JSON integer outside the int32 range is treated as a type mismatch.
                LogTypeMismatchOnce(settingNamespace, key, expectedType: "int32", actual: token.Type);
                value = default;
                return false;
            }
        }

        // Cross-version compat: mirrors TryGetBool — accept an int written as a string.
        if (
            token.Type == JTokenType.String
            && int.TryParse(
                token.Value<string>(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out int parsed
            )
        )
        {
            LogCoercionOnce(
                settingNamespace,
                key,
                expectedType: "int",
                actual: token.Type
            );
            value = parsed;
            return true;
        }

        LogTypeMismatchOnce(settingNamespace, key, expectedType: "int", actual: token.Type);
        value = default;
        return false;
    }

    public static bool TryGetString(
        string settingNamespace,
        string key,
        [MaybeNullWhen(false)] out string value
    )
    {
        if (!TryGetRaw(settingNamespace, key, out JToken? token))
        {
            value = default;
            return false;
        }

        if (token.Type == JTokenType.String)
        {
            // A JSON null has its own token type, so it fails this check and ends as a type
            // mismatch, not as a null string.
            value = token.Value<string>();
            return true;
        }

        // Unquoted primitives (big integers, integers, floats, booleans) are accepted
        // in their JSON text form.
        if (
            token.Type is JTokenType.Integer
                or JTokenType.Float
                or JTokenType.Boolean
        )
        {
            // Strip surrounding double quotes from the JSON text.
            value = token.ToString(Formatting.None).Trim('"');

            // Big integers are a normal shape for long digit strings, so they are not
            // logged as coercions.
            if (token is not JValue { Value: System.Numerics.BigInteger })
            {
                LogCoercionOnce(
                    settingNamespace,
                    key,
                    expectedType: "string",
                    actual: token.Type
                );
            }

            return true;
        }

        LogTypeMismatchOnce(settingNamespace, key, expectedType: "string", actual: token.Type);
        value = null;
        return false;
    }

    private static void LogTypeMismatchOnce(
        string ns,
        string key,
        string expectedType,
        JTokenType actual
    )
    {
        // TryAdd makes the warning fire once per key, case-insensitive, even when threads race.
        if (!LoggedTypeMismatches.TryAdd((ns, key), 0))
            return;

        Log.Warn(
            $"Settings override '{ns}\\{key}' has wrong type: expected "
                + $"{expectedType}, got {actual}. Override ignored for this key; "
                + "registry value applies."
        );
    }

    private static void LogCoercionOnce(
        string ns,
        string key,
        string expectedType,
        JTokenType actual
    )
    {
        if (!LoggedCoercions.TryAdd((ns, key), 0))
            return;

        Log.Info(
            $"Settings override '{ns}\\{key}' coerced from {actual} to "
                + $"{expectedType} (cross-version compatibility)."
        );
    }

    /// <summary>
    /// False before Load even if Values still holds entries.
    /// </summary>
    public static bool HasOverride(string settingNamespace, string key) =>
        _isLoaded && Values.ContainsKey((settingNamespace, key));

    /// <summary>
    /// True if <c>(ns, key)</c> appears in the source machine's <c>Enforced</c> list.
    /// </summary>
    public static bool IsEnforced(string settingNamespace, string key) =>
        _isLoaded && Enforced.Contains((settingNamespace, key));

    /// <summary>
    /// Marks an override key as having just been silently rejected by
    /// <c>ManagedPreferences.IsManagedRestricted</c>, so the operator can be told
    /// once why their override didn't take effect.
    /// </summary>
    /// <returns>True on the first call for this key, false on subsequent
    /// calls. Callers gate their log emit on the return value.</returns>
    public static bool MarkWriteSuppressed(string settingNamespace, string key) =>
        LoggedSuppressions.TryAdd((settingNamespace, key), 0);

    /// <summary>
    /// Logs every override key the runtime never consumed via a TryGet*-family
    /// call. Typically signals: (a) a typo in the key name, (b) stale keys carried
    /// over from an older export or product version, or (c) a setting the current
    /// product doesn't have.
    /// </summary>
    public static void ReportUnusedOverrides()
    {
        // Does nothing before Load, so nothing is reported when no file was loaded.
        if (!_isLoaded)
            return;

        // Snapshot the unused keys before logging.
        List<(string Ns, string Key)> unused = Values
            .Keys.Where(k => !Touched.ContainsKey(k))
            .ToList();

        foreach ((string ns, string key) in unused)
        {
            Log.Warn(
                $"Settings override '{ns}\\{key}' was not consumed — unknown setting or typo?"
            );
        }
    }

    /// <summary>Marks the key Touched on lookup hit; misses stay invisible.</summary>
    private static bool TryGetRaw(
        string settingNamespace,
        string key,
        [NotNullWhen(true)] out JToken? value
    )
    {
        if (!_isLoaded)
        {
            value = null;
            return false;
        }

        if (Values.TryGetValue((settingNamespace, key), out JToken? found))
        {
            // Only lookup hits are recorded, so Touched stays a subset of Values' keys.
            Touched[(settingNamespace, key)] = 0;
            value = found;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>Test fixture — drops loaded state so specs can re-load.</summary>
    internal static void ResetForTests()
    {
        // Clears every bag and latch before clearing the flag, so the next Load starts from an
        // empty state.
        Values.Clear();
        Touched.Clear();
        LoggedSuppressions.Clear();
        LoggedCoercions.Clear();
        LoggedTypeMismatches.Clear();
        Enforced.Clear();
        LoadedFromPath = null;
        _isLoaded = false;
    }
}
