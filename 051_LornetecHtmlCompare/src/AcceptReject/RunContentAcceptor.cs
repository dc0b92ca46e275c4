/*
 * Accepts or rejects one revision-group span of run content. Each entry first checks whether the
 * whole group can be dropped outright. If not, it runs a shared partial pass: strip redline
 * formatting, remove the descendants the decision discards, mark the surviving run content
 * unchanged, and clear the group's annotation. Accept discards deleted and grammar-deleted
 * content, while reject discards inserted and grammar-inserted content.
 */
using System;
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.AcceptReject;

internal class RunContentAcceptor
{
    private readonly RedlineFormatter _redlineFormatter;

    public RunContentAcceptor(RedlineFormatter redlineFormatter)
    {
        _redlineFormatter = redlineFormatter;
    }

    public void AcceptRevision(HtmlSpan revisionGroup)
    {
        // The whole group goes only when it holds run content and every run is grammar-deleted.
        // Runs [GrammarDeleted, GrammarDeleted] remove the span, while runs [GrammarDeleted,
        // NoChange] take the partial pass, which drops the first run and keeps the second.
        if (AllDescendantsInsertedOrDeleted(revisionGroup))
        {
            revisionGroup.Remove();
            return;
        }

        HandleGrammarPassThroughAndMoved(revisionGroup, IsGrammarDeleted, IsDeleted);
    }

    public void RejectRevision(HtmlSpan revisionGroup)
    {
        // Removes the whole group only when it has grammar-inserted content and every run in it
        // is grammar-inserted; any mix takes the partial pass.
        if (AnyDescendantInserted(revisionGroup))
        {
            revisionGroup.Remove();
            return;
        }

        HandleGrammarPassThroughAndMoved(revisionGroup, IsGrammarInserted, IsInserted);
    }

    private void HandleGrammarPassThroughAndMoved(HtmlSpan container, 
        Predicate<HtmlElement> grammarRule,
        Predicate<HtmlElement> deletedRule)
    {
        _redlineFormatter.RemoveRedlineFormatting(container);
        container.Descendants()
            .Where(a => grammarRule(a) || deletedRule(a))
            .Remove();
            
        // The reset comes after the removal so the predicates above still see the original change
        // types. Resetting first would leave changed run content in place.
        container.Descendants<IRunContent>()
            .ForEach(r => r.SetChangeType(ChangeType.NoChange));

        RevisionGroupAnnotator.RemoveAnnotation(container);
    }

    private static bool IsGrammarInserted(HtmlElement a) 
        => a is IRevisable { ChangeType: ChangeType.GrammarInserted };

    private static bool IsGrammarDeleted(HtmlElement a) 
        => a is IRevisable { ChangeType: ChangeType.GrammarDeleted };

    private static bool IsDeleted(HtmlElement a) 
        => a is IRevisable { ChangeType: ChangeType.Deleted };

    private static bool IsInserted(HtmlElement a) 
        => a is IRevisable { ChangeType: ChangeType.Inserted };
    
    /// <summary>
    /// The Any check keeps a group with no run content out of the whole-group path, since All is
    /// true over an empty sequence.
    /// </summary>
    private static bool AllDescendantsInsertedOrDeleted(HtmlSpan a) =>
        a.Descendants<IRunContent>().Any() &&
        a.Descendants<IRunContent>().All(r => r.ChangeType == ChangeType.GrammarDeleted);

    private static bool AnyDescendantInserted(HtmlSpan a) =>
        a.Descendants().Any(IsGrammarInserted) &&
        a.Descendants<IRunContent>().All(r => r.ChangeType == ChangeType.GrammarInserted);
}
