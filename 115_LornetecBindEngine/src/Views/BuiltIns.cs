using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The shipped sets — patterns, reasons, settings defaults — loaded from the embedded
/// BuiltIns.json. The settings defaults and the shipped catalogues are handed out as
/// fresh copies, never as the loaded data itself.
/// </summary>
internal static class BuiltIns
{
    /// <summary>
    /// Must stay the first field: static initializers run in textual order, and the fields below
    /// read Data while they are being initialized.
    /// </summary>
    private static readonly JsonObject Data = Load();

    /// <summary>The patterns, with their detectors, as the data file lists them.</summary>
    public static readonly IReadOnlyList<PatternDto> Patterns = Parse<List<PatternDto>>("patterns");

    /// <summary>The reason codes, as the data file lists them.</summary>
    public static readonly IReadOnlyList<ReasonCodeDto> ReasonCodes = Parse<List<ReasonCodeDto>>("reasonCodes");

    /// <summary>The pattern name per pattern id — what a catalogue CSV row's "pattern" column matches against.</summary>
    public static readonly IReadOnlyDictionary<string, string> PatternNames = Patterns.ToDictionary(
        p => p.Id, p => p.Name, StringComparer.Ordinal);

    /// <summary>The settings defaults, as a fresh copy.</summary>
    public static JsonObject SettingsDefaults =>
        Data["settingsDefaults"]!.DeepClone().AsObject();

    /// <summary>The shipped catalogue array, fresh copies, for the CSV writer.</summary>
    public static IEnumerable<JsonObject> Shipped(string catalogue) =>
        Data[catalogue]?.AsArray().Select(x => x!.DeepClone().AsObject())
        ?? Enumerable.Empty<JsonObject>();

    /// <summary>The documented pattern name for a flag's criterion, falling back to the criterion itself.</summary>
    public static string CriterionLabel(string criterion) =>
        PatternNames.GetValueOrDefault(criterion, criterion);

    /// <summary>The documented reason name for a flag's reason, or null if the code is unknown.</summary>
    public static string? ReasonName(string reasonCode) =>
        ReasonCodes.FirstOrDefault(r => r.Id == reasonCode)?.Name;

    /// <summary>
    /// Each section is deserialized with the shared BindJson options, so names bind the same way as
    /// elsewhere.
    /// </summary>
    private static T? Parse<T>(string section) => Data[section].Deserialize<T>(BindJson.Options);

    /// <summary>
    /// Runs once, in the type initializer. A throw here surfaces as a TypeInitializationException
    /// on every later use of BuiltIns.
    /// </summary>
    private static JsonObject Load()
    {
        using Stream s = typeof(BuiltIns).Assembly.GetManifestResourceStream("Lornetec.Bind.Engine.Views.Data.BuiltIns.json")
                         ?? throw new InvalidOperationException("BuiltIns.json is not embedded");
        // The root of the file must be a JSON object, because AsObject throws on an array or a
        // value.
        return JsonNode.Parse(s)!.AsObject();
    }
}
