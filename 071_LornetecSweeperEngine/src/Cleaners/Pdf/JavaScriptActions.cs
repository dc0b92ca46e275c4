/*
 * Finds PDF actions that are JavaScript, or that chain to a JavaScript action through /Next, in
 * four places: the document catalog's /OpenAction, the catalog's /AA entries, page annotations and
 * outline items. Scan only reports each hit. Clean asks the policy about each hit and deletes the
 * key that refers to the action when told to remove it. Find lazily joins three yield-based
 * searches, each of which hands back the dictionary and key holding an action. containsJavaScript
 * walks an action's /Next chain through Descendants to decide whether the action qualifies.
 */
using Lornetec.PDF.Common;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

internal class JavaScriptActions : IStep
{
    /// <summary>
    /// Adds one JavaScriptAction entry per hit, labelled with its context, and leaves the document
    /// unchanged; the cleaner and config are not used here.
    /// </summary>
    public void Scan(
        IDispatchingCleaner cleaner,
        Config config,
        QPdfDoc doc,
        FileScanBuilder report)
    {
        foreach (var action in Find(doc))
        {
            var entry = new MetadataEntry.JavaScriptAction(action.Context);
            report.Add(entry);
        }
    }

    public void Clean(
        IDispatchingCleaner cleaner,
        Config config,
        QPdfDoc doc,
        FileCleaningBuilder report)
    {
        // Make sure we find and remove EVERY action.
        var enumerate = Find(doc);
        foreach (var action in enumerate)
        {
            var entry = new MetadataEntry.JavaScriptAction(action.Context);
            // The policy is asked once per hit, with the file path and the entry, and the entry is
            // recorded with that decision before it is applied.
            var cleanAction = config.Policy.GetAction(report.Path, entry);
            report.Add(entry, cleanAction);

            switch (cleanAction)
            {
                case CleaningAction.Preserve:
                {
                    break;
                }
                case CleaningAction.Remove:
                {
                    // Deleting the key drops the whole action value, including any non-JavaScript
                    // actions chained with it through /Next.
                    action.Container.RemoveKey(action.Key);
                    break;
                }
                case CleaningAction.StringReplace:
                {
                    // This decision stops cleaning with an exception instead of leaving the action
                    // in place.
                    throw new InvalidCaseException("Replace is not supported for JavaScript actions.");
                }
                default:
                {
                    throw new InvalidCaseException("Unexpected clean action: " + cleanAction.GetType().Name);
                }
            }
        }
    }

    private static IEnumerable<JavaScriptAction> Find(QPdfDoc doc)
    {
        var documentActions = FindDocumentActions(doc);
        var annotations = FindAnnotationActions(doc);
        var outlineActions = FindOutlineActions(doc);

        // The three searches run lazily and in this order, so in Clean each key is removed as soon
        // as its hit is yielded, before later dictionaries are read.
        return
            documentActions.Concat(annotations)
                .Concat(outlineActions);
    }

    /// <summary>
    /// Checks the catalog's /OpenAction value, then each entry of its /AA dictionary. Each
    /// qualifying /AA entry is yielded separately, with "DocumentAdditionalAction:" followed by its
    /// key as the context.
    /// </summary>
    private static IEnumerable<JavaScriptAction> FindDocumentActions(QPdfDoc doc)
    {
        var catalog = doc.Root;
        if (catalog.TryGetValue("/OpenAction", out QPdfObject action) && containsJavaScript(action))
        {
            var context = "DocumentOpenAction";
            yield return new JavaScriptAction(catalog, "/OpenAction", context);
        }

        if (catalog.TryGetValue("/AA", out QPdfDict catalogAdditionalActions))
        {
            foreach (var key in catalogAdditionalActions.GetKeys())
            {
                // An entry is skipped when its value can't be read as a QPdfObject or holds no
                // JavaScript action.
                if (!catalogAdditionalActions.TryGetValue(key, out QPdfObject value) ||
                    !containsJavaScript(value))
                {
                    continue;
                }

                var context = $"DocumentAdditionalAction:{key}";
                yield return new JavaScriptAction(catalogAdditionalActions, key, context);
            }
        }
    }

    /// <summary>
    /// Pages without /Annots are skipped. For every dictionary that annots.Descendants returns, the
    /// /A action and each entry of the /AA dictionary are checked separately.
    /// </summary>
    private static IEnumerable<JavaScriptAction> FindAnnotationActions(QPdfDoc doc)
    {
        foreach (var page in doc.EnumeratePages())
        {
            var annots = page.Annots;
            if (annots is null)
            {
                continue;
            }

            var descendants = annots.Descendants<QPdfDict>();
            foreach (var descendant in descendants)
            {
                if (descendant.TryGetValue("/A", out QPdfObject value))
                {
                    if (containsJavaScript(value))
                    {
                        var context = $"AnnotationAction";
                        yield return new JavaScriptAction(descendant, "/A", context);
                    }
                }

                // Also look for additional actions for the annotation.
                if (descendant.TryGetValue("/AA", out QPdfDict additionalActions))
                {
                    foreach (var key in additionalActions.GetKeys())
                    {
                        if (!additionalActions.TryGetValue(key, out QPdfObject value2) ||
                            !containsJavaScript(value2))
                        {
                            continue;
                        }

                        var context = $"AnnotationAdditionalAction:{key}";
                        yield return new JavaScriptAction(additionalActions, key, context);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks depth-first from an action value using an explicit stack. A dictionary is yielded and
    /// its /Next is pushed; an array has its dictionary and array items pushed. For example, a GoTo
    /// dictionary whose /Next is an array holding a JavaScript action yields the GoTo dictionary,
    /// then the JavaScript one. Other keys of a dictionary are not followed.
    /// </summary>
    private static IEnumerable<QPdfDict> Descendants(QPdfObject root)
    {
        var stack = new Stack<QPdfObject>();
        var visited = new HashSet<QPdfObject>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var item = stack.Pop();
            // An object the visited set already holds is skipped, which ends a /Next chain that
            // leads back to an earlier object.
            if (!visited.Add(item))
            {
                continue;
            }

            switch (item)
            {
                case QPdfDict dict:
                {
                    yield return dict;

                    if (dict.TryGetValue("/Next", out QPdfObject next))
                    {
                        stack.Push(next);
                    }

                    break;
                }
                case QPdfArray { Items: var items }:
                {
                    foreach (var pdfObject in items)
                    {
                        // Other item types would yield nothing if pushed, so they are left out.
                        if (pdfObject is QPdfDict or QPdfArray)
                        {
                            stack.Push(pdfObject);
                        }
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same /A and per-key /AA checks to each outline item from EnumerateOutlineItems.
    /// </summary>
    private static IEnumerable<JavaScriptAction> FindOutlineActions(QPdfDoc doc)
    {
        foreach (var dict in doc.EnumerateOutlineItems())
        {
            if (dict.TryGetValue("/A", out QPdfObject action) &&
                containsJavaScript(action))
            {
                yield return new JavaScriptAction(dict, "/A", "OutlineAction");
            }

            if (dict.TryGetValue("/AA", out QPdfDict additionalActions))
            {
                foreach (var key in additionalActions.GetKeys())
                {
                    if (additionalActions.TryGetValue(key, out QPdfObject value) &&
                        containsJavaScript(value))
                    {
                        var context = $"OutlineAdditionalAction:{key}";
                        yield return new JavaScriptAction(additionalActions, key, context);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any dictionary reached from value has an /S name of /JavaScript; Any stops
    /// the walk at the first such dictionary.
    /// </summary>
    private static bool containsJavaScript(QPdfObject value)
    {
        var isAction = Descendants(value);
        return isAction.Any(hasJavaScriptAction);

        bool hasJavaScriptAction(QPdfDict d)
        {
            // The name is compared ordinally with its leading slash, so a differently cased name
            // does not match.
            return d.TryGetValue("/S", out QPdfName s) &&
                string.Equals(
                    s.Value,
                    "/JavaScript",
                    StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Identifies a hit by the dictionary holding it and the key within it, which is what Clean
    /// removes, plus the label used for the report entry.
    /// </summary>
    private sealed record JavaScriptAction(
        QPdfDict Container,
        string Key,
        string Context);
}
