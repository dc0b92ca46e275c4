/*
 * Recognizes document data by the root namespaces in Valid and by the property names in
 * CreateSingletons or the numbered chunk pattern, and applies the policy to it. IsCreatePart
 * checks a part's root element. Clean receives the removal as a callback from its caller, so it
 * only decides whether to run the callback and what to report.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;
using log4net;
using CleaningAction = Lornetec.Sweeper.Engine.Policies.CleaningAction;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal static class CreateDocumentData
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CreateDocumentData));

    // Recognized Create root element namespaces.
    private static readonly HashSet<string> Valid = new(StringComparer.Ordinal)
    {
        "urn:lornetec:create:document:v1",
        "urn:lornetec:create:document:v2",
    };

    private static readonly HashSet<string> CreateSingletons = new(StringComparer.Ordinal)
    {
        "LornetecCreateDocId",
        "LornetecCreateLibraryId",
        "LornetecCreateTemplateId",
        "LornetecCreateTemplateVersion",
        "LornetecCreateCreatedAt",
        "LornetecCreateFiledTo",
        "LornetecCreatePartChunks",
    };

    public static bool IsCreateProperty(string? name)
    {
        // Both sets compare ordinally, so a name that differs only in case does not match.
        return name is not null && (CreateSingletons.Contains(name) || IsNumberedChunk(name));
    }

    private static bool IsNumberedChunk(string name)
    {
        // The length test is what rejects the bare prefix, because All returns true on an empty
        // sequence; char.IsAsciiDigit accepts only 0 to 9.
        const string prefix = "LornetecCreatePart";

        // Needs at least one digit after the prefix: "LornetecCreatePart12" matches, while
        // "LornetecCreatePart" and "LornetecCreatePartX" do not. "LornetecCreatePartChunks" only
        // matches through the singleton set.
        return name.Length > prefix.Length
            && name.StartsWith(prefix, StringComparison.Ordinal)
            && name.Skip(prefix.Length).All(char.IsAsciiDigit);
    }

    public static bool IsCreatePart(IReadOnlyXElement? root)
    {
        // Needs both the local name document and a namespace listed in Valid; a document root in
        // any other namespace is classed as user-defined custom XML by ContentContainers.
        return root is not null
            && root.Name.LocalName == "document"
            && Valid.Contains(root.Name.NamespaceName);
    }

    public static void Clean(IPolicy policy, FileCleaningBuilder report, Action remove)
    {
        var entry = new MetadataEntry.CreateDocumentData();
        var action = policy.GetAction(report.Path, entry);
        switch (action)
        {
            case CleaningAction.Preserve:
                break;

            case CleaningAction.Remove:
                remove();
                break;

            // Unlike ContentContainers, this does not throw on an unsupported action: it logs a
            // warning, turns the action into Remove and carries it out, so the report shows
            // Remove.
            default:
                Log.Warn($"Lornetec Create document data has action {action.GetType().Name}, which it does not support; removing it");
                action = new CleaningAction.Remove();
                remove();
                break;
        }

        report.Add(entry, action);
    }
}
