/*
 * Wraps a PDF AcroForm dictionary and reads its /DR, /DA and /Fields entries on each access.
 * EnumerateFields wraps each dictionary in /Fields. EnumerateTerminalFields builds on it,
 * expanding non-terminal fields through their kids so that only leaf fields come out. Both are
 * lazy, so nothing is read until the result is iterated. RemoveFieldAndPruneParents edits the same
 * tree: it removes a field from its parent's kids and moves up while a parent is left empty,
 * ending at the /Fields array.
 */
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Qpdf.Models;

public sealed class QPdfAcroForm
{
    private readonly QPdfDict _acroForm;

    internal QPdfAcroForm(QPdfDict acroForm)
    {
        _acroForm = acroForm;
    }

    public QPdfDict? DefaultResources => _acroForm.GetValueOrDefault<QPdfDict>("/DR");

    public QPdfString? DefaultAppearance => _acroForm.GetValueOrDefault<QPdfString>("/DA");

    private QPdfArray? Fields => _acroForm.GetValueOrDefault<QPdfArray>("/Fields");

    /// <summary>
    /// False when /Fields is absent or has zero elements. Length counts every element, including
    /// non-dictionary items that EnumerateFields skips.
    /// </summary>
    public bool HasFields => Fields?.Length is not (null or 0);

    public IEnumerable<IQPdfFieldDict> EnumerateFields()
    {
        var fieldsArray = Fields;
        if (fieldsArray is null)
            yield break;

        // Items that are not dictionaries are skipped without error.
        foreach (var item in fieldsArray.Items.OfType<QPdfDict>())
            yield return QPdfFieldDictFactory.FromHandle(item);
    }

    /// <summary>
    /// Fields come out depth-first in /Fields order. A field that is neither kind throws
    /// InvalidCaseException only when iteration reaches it.
    /// </summary>
    public IEnumerable<IQPdfTerminalFieldDict> EnumerateTerminalFields() =>
        EnumerateFields().SelectMany(
            fieldDict => fieldDict switch
            {
                QPdfNonTerminalFieldDict nonTerminal => EnumerateTerminalKids(nonTerminal),
                IQPdfTerminalFieldDict terminal => Enumerable.Repeat(terminal, 1),
                _ => throw new InvalidCaseException(fieldDict),
            }
        );

    /// <summary>
    /// For example, a node with kids A (terminal) and B (non-terminal, holding terminal C) yields
    /// A, then C.
    /// </summary>
    private static IEnumerable<IQPdfTerminalFieldDict> EnumerateTerminalKids(
        QPdfNonTerminalFieldDict nonTerminalKid) =>
        nonTerminalKid.EnumerateKids()
            .SelectMany(
                kid => kid switch
                {
                    QPdfNonTerminalFieldDict nonTerminal => EnumerateTerminalKids(nonTerminal),
                    IQPdfTerminalFieldDict terminalField => Enumerable.Repeat(terminalField, 1),
                    _ => throw new InvalidCaseException(kid),
                }
            );

    public void RemoveFieldAndPruneParents(IQPdfFieldDict field)
    {
        // Example: leaf L is the only kid of P, and P has no parent. Removing L leaves P's /Kids
        // empty, so the loop repeats with P, and P is removed from /Fields.
        while (true)
        {
            var parent = field.Parent;
            if (parent == null)
            {
                var fieldsArray = Fields;
                if (fieldsArray is null)
                    return;

                // The removed element is the handle in indirect form, matching the form used for
                // parent kid arrays below.
                fieldsArray.Remove(field.GetHandle().MakeIndirect());
                return;
            }

            // A field with a parent needs /Kids on that parent, or the assertion fails.
            var parentKids = parent.Kids.AssertNotNull();
            parentKids.Remove(field.GetHandle().MakeIndirect());

            // The parent still has other kids, so it is kept and pruning stops.
            if (parentKids.Length > 0)
                return;

            field = parent;
        }
    }
}
