using System;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Utils;

/// <summary>
/// Carries out the policy's action for one metadata-bearing XML element or attribute and records
/// the action in the cleaning report. Preserve leaves the node as it is, StringReplace rewrites its
/// text, and every other action removes it.
/// </summary>
internal static class XmlCleaningExtensions
{
    public static void Apply(this IPolicy policy, XElement element, FileCleaningBuilder report, Func<XElement, MetadataEntry> toEntry)
    {
        var entry = toEntry(element);
        var action = policy.GetAction(report.Path, entry);
        switch (action)
        {
            case CleaningAction.Preserve:
                break;
            case CleaningAction.StringReplace replace:
                // A property whose value sits in a typed child (<vt:lpwstr> ...) keeps that child;
                // only the text of its innermost element changes.
                var target = element.DescendantsAndSelf().FirstOrDefault(e => !e.HasElements) ?? element;
                target.Value = replace.Value;
                break;
            default:
                element.Remove();
                break;
        }

        report.Add(entry, action);
    }

    public static void Apply(this IPolicy policy, XAttribute attribute, FileCleaningBuilder report, MetadataEntry entry)
    {
        var action = policy.GetAction(report.Path, entry);
        switch (action)
        {
            case CleaningAction.Preserve:
                break;
            case CleaningAction.StringReplace replace:
                attribute.Value = replace.Value;
                break;
            default:
                attribute.Remove();
                break;
        }

        report.Add(entry, action);
    }
}
