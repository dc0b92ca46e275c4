using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

/// <summary>
/// Implements the cleaning and scanning steps for embedded (attached) files in a PDF document.
/// </summary>
/// <remarks>
/// The embedded-files tree is located at <c>/Names/EmbeddedFiles</c> under the document catalog.
/// This tree is a name-tree: a rooted tree of dictionaries, each node holding
/// either a leaf-node list (<c>/Names</c>) or an intermediate-node list (<c>/Kids</c>).
/// Leaf-node name/value pairs are laid out as alternating name-string / file-specification
/// pairs.
/// This implementation walks that tree, processing every file-specification dictionary encountered.
/// It does NOT scan namespaces that may be linked via the <c>/AF</c> key of a filespec,
/// nor does it inspect associations (<c>/AFRelationship</c>) or subtypes (<c>/Subtype</c>).
/// </remarks>
internal class EmbeddedFiles : IStep
{
    /// <summary>
    /// Scans the document for embedded file specifications and records each file it finds.
    /// </summary>
    /// <param name="cleaner">The dispatching cleaner used to scan for nested sensitive content in attached files.</param>
    /// <param name="config">The run configuration.</param>
    /// <param name="doc">The PDF document being scanned.</param>
    /// <param name="report">The file scan report to which findings are added.</param>
    public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
    {
        // Walk every embedded file specification in the document and scan it for
        // nested sensitive content, recording any files found.
        IterateEmbeddedFiles(
            doc,
            fileSpec => FileSpec.ScanFileSpec(cleaner, config, fileSpec, report)
        );
    }

    /// <summary>
    /// Cleans the document, either removing the embedded files or recursively cleaning them,
    /// according to the policy's action for attached files.
    /// </summary>
    /// <param name="cleaner">The dispatching cleaner used to clean nested attached files.</param>
    /// <param name="config">The run configuration, holding the policy.</param>
    /// <param name="doc">The PDF document being cleaned.</param>
    /// <param name="report">The file cleaning report to which the action for each embedded file is added.</param>
    public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
    {
        // The action may be null; null and any action other than Preserve or Remove end in the
        // exception below.
        CleaningAction? action = config.Policy.GetAction(report.Path, MetadataKind.AttachedFiles);

        switch (action)
        {
            // The cases match on the runtime type of the action, since each action is its own
            // nested type.
            case CleaningAction.Preserve:
                CleanEmbeddedFiles(cleaner, config, doc, report);
                break;
            case CleaningAction.Remove:
                RemoveEmbeddedFiles(doc, report);
                break;
            default:
                {
                    throw new InvalidOperationException();
                }
        }
    }

    static void CleanEmbeddedFiles(
        IDispatchingCleaner cleaner,
        Config config,
        QPdfDoc doc,
        FileCleaningBuilder report
    )
    {
        // One Preserve instance is shared by the report entries of every embedded file in this
        // walk.
        var action = new CleaningAction.Preserve();

        // Walk and clean every embedded file on the way rather than removing anything.
        IterateEmbeddedFiles(
            doc,
            fileSpec =>
            {
                var reportItem = new MetadataEntry.AttachedFiles(FileSpec.GetFileName(fileSpec));

                // The entry is added before the nested clean runs, so it is in the report even if
                // that cleaning throws.
                report.Add(reportItem, action);

                FileSpec.CleanFileSpec(cleaner, config, fileSpec, report);
            }
        );
    }

    static void RemoveEmbeddedFiles(
        QPdfDoc doc,
        FileCleaningBuilder report
    )
    {
        var action = new CleaningAction.Remove();

        // Remove every embedded file by filtering it out of the embedded-files tree.
        FilterEmbeddedFiles(
            doc,
            fileSpec =>
            {
                var reportItem = new MetadataEntry.AttachedFiles(FileSpec.GetFileName(fileSpec));

                report.Add(reportItem, action);

                // Returning false for every filespec empties the tree of filespec entries; entries
                // that are not filespecs stay, as FilterTree keeps them.
                return false;
            }
        );
    }

    /// <summary>
    /// Iterates over all embedded file specifications (EmbeddedFiles) located in the document.
    /// This traverses the embedded-files name-tree breadth-first, invoking
    /// <paramref name="fileSpec"/> once for each file-specification dictionary found.
    /// </summary>
    /// <param name="doc">The PDF document containing the embedded-files tree.</param>
    /// <param name="fileSpec">The delegate invoked for each embedded file specification.</param>
    static void IterateEmbeddedFiles(QPdfDoc doc, Action<QPdfDict> fileSpec)
    {
        if (!doc.Root.TryGetValue("/Names", out QPdfDict? names))
        {
            // If the document does not contain a name tree then it cannot embed anything.
            return;
        }

        if (!names.TryGetValue("/EmbeddedFiles", out QPdfDict? efRoot))
        {
            // If the document does not contain embedded files info then there can be none.
            return;
        }

        // Name trees are rooted trees of dictionaries. Walk them breadth-first and
        // invoke the delegate for every file-specification dictionary encountered.
        // Wrappers are made afresh on every lookup, so nodes are told apart by object id; only an
        // indirect node can be reached twice.
        var tree = new Queue<QPdfDict>();
        var visited = new HashSet<QPdfObjectId>();
        // Marking the root stops a kid that points back at it from queueing it a second time.
        if (efRoot.IsIndirect()) visited.Add(efRoot.GetId());
        tree.Enqueue(efRoot);

        while (tree.Count > 0)
        {
            QPdfDict treeItem = tree.Dequeue();

            if (treeItem.TryGetValue("/Names", out QPdfArray? names2))
            {
                // Leaf node: name/value pairs are laid out as alternating
                // name-string / file-specification, so values sit at odd indices.
                for (int i = names2.Length, n = 0; n + 1 < i; n += 2)
                {
                    // Values that are not dictionaries, or not filespecs, are skipped without
                    // notice.
                    if (names2[n + 1] is QPdfDict fileSpecDict && FileSpec.IsFilespec(fileSpecDict))
                    {
                        // Invoke the delegate only if the element is a valid filespec
                        fileSpec(fileSpecDict);
                    }
                }
            }

            // This is not an else branch, so a node holding both /Names and /Kids has both
            // handled.
            if (treeItem.TryGetValue("/Kids", out QPdfArray? kids))
            {
                // Intermediate node: the kids list contains further nodes to descend into.
                foreach (QPdfDict item in kids.Items.OfType<QPdfDict>())
                {
                    // Direct kids are always queued. An indirect kid is queued only the first time
                    // its id is seen, so a cycle in the tree cannot loop forever.
                    if (!item.IsIndirect() || visited.Add(item.GetId()))
                    {
                        tree.Enqueue(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Filters out the embedded file specifications (EmbeddedFiles) located in the document.
    /// The delegate is invoked for each embedded file specification; returning <c>false</c>
    /// removes that file's entry, while returning <c>true</c> keeps it.
    /// </summary>
    /// <remarks>
    /// Name trees may hold further trees, which the traversal descends into recursively.
    /// </remarks>
    /// <param name="doc">The PDF document whose embedded-files tree is filtered in place.</param>
    /// <param name="fileSpec">
    /// The predicate deciding whether each embedded file specification is kept
    /// (<c>true</c>) or removed (<c>false</c>).
    /// </param>
    static void FilterEmbeddedFiles(QPdfDoc doc, Predicate<QPdfDict> fileSpec)
    {
        if (!doc.Root.TryGetValue("/Names", out QPdfDict? names))
        {
            // If the document does not contain a name tree then it cannot embed anything.
            return;
        }

        if (!names.TryGetValue("/EmbeddedFiles", out QPdfDict? efRoot))
        {
            // If the document does not contain embedded files info then there can be none.
            return;
        }

        // Name trees are rooted trees of dictionaries. Filter the tree recursively,
        // removing entries whose filespec has been rejected.
        FilterTree(efRoot, fileSpec);
    }

    /// <summary>
    /// Recursively filters a node of the embedded-files name-tree, keeping every file-specification
    /// entry the predicate approves and dropping the rest.
    /// </summary>
    /// <remarks>
    /// A node is either a leaf (holding a <c>/Names</c> pair list) or an intermediate node
    /// (holding a <c>/Kids</c> list); non-filespec leaf entries are kept unconditionally.
    /// </remarks>
    /// <param name="tree">The name-tree node dictionary to filter.</param>
    /// <param name="fileSpec">The predicate deciding whether each file specification is kept.</param>
    /// <returns>The result of filtering the node's entries or kids.</returns>
    static bool FilterTree(QPdfDict tree, Predicate<QPdfDict> fileSpec)
    {
        // Each top-level call starts with an empty visited set, so a node can be filtered again on
        // a later call.
        return FilterTree(tree, fileSpec, new HashSet<QPdfObjectId>());
    }

    /// <summary>
    /// The visited set is passed down the whole recursion, so a node shared by two parents is
    /// filtered only once.
    /// </summary>
    private static bool FilterTree(QPdfDict tree, Predicate<QPdfDict> fileSpec, HashSet<QPdfObjectId> visited)
    {
        // Wrappers are made afresh on every lookup, so nodes are told apart by object id; only an
        // indirect node can be reached twice.
        if (tree.IsIndirect() && !visited.Add(tree.GetId()))
        {
            // Node already filtered on this walk; leave it as it is.
            return true;
        }

        // A node holding /Names is treated as a leaf here, and its /Kids, if any, are not
        // filtered.
        if (tree.TryGetValue("/Names", out QPdfArray? names))
        {
            // Leaf node: name/value pairs alternate name-string / file-specification.
            return names.FilterNames<QPdfDict>(itemDict =>
                !FileSpec.IsFilespec(itemDict) || fileSpec(itemDict)
            );
        }

        // Intermediate node: filter the kids recursively.
        QPdfArray? kids = tree.GetKey<QPdfArray>("/Kids");

        // The result for each kid comes from its own filtering, and a kid already visited yields
        // true.
        return kids.Filter<QPdfDict>(d => FilterTree(d, fileSpec, visited));
    }
}
