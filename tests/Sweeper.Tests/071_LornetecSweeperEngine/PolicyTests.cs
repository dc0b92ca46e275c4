/*
 * Exercises the policy types directly, without the engine: family rules, per-resource overrides,
 * profiles turned into policies, the KeepsEverything check, per-resource passwords and the
 * kind-group helpers on MetadataKind. Resources are built from file names. The first test expects
 * a .docx to match a Word rule and a .pdf not to.
 */
using System;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Sweeper.Tests;

public class PolicyTests
{
    private static readonly ResourceNode Docx = ResourcePath.From((FilePath)"a.docx");
    private static readonly ResourceNode Pdf = ResourcePath.From((FilePath)"b.pdf");

    [Fact]
    public void Family_rule_applies_to_files_of_that_family_only()
    {
        // With a Preserve default, only the Word/Author pair is removed. The PDF author and the
        // Word title both fall back to Preserve.
        var policy = new Policy(DefaultPolicy.Preserve);
        policy.AddRule(new PolicyRule(DocumentFamily.Word, MetadataKind.Author, new CleaningAction.Remove()));

        Assert.IsType<CleaningAction.Remove>(policy.GetAction(Docx, MetadataKind.Author));
        Assert.IsType<CleaningAction.Preserve>(policy.GetAction(Pdf, MetadataKind.Author));
        Assert.IsType<CleaningAction.Preserve>(policy.GetAction(Docx, MetadataKind.Title));
    }

    [Fact]
    public void Override_for_a_resource_wins_over_the_family_rule()
    {
        var policy = new Policy(DefaultPolicy.Remove);
        policy.AddRule(new PolicyRule(DocumentFamily.Word, MetadataKind.Comments, new CleaningAction.Remove()));
        policy.AddOverride(new PolicyOverride(Docx, MetadataKind.Comments, new CleaningAction.Preserve()));

        // The override names a.docx only. c.docx still gets Remove, which the family rule and the
        // Remove default would both give.
        Assert.IsType<CleaningAction.Preserve>(policy.GetAction(Docx, MetadataKind.Comments));
        Assert.IsType<CleaningAction.Remove>(policy.GetAction(ResourcePath.From((FilePath)"c.docx"), MetadataKind.Comments));
    }

    [Fact]
    public void Profile_policy_throws_for_a_kind_without_a_rule()
    {
        var profile = new Profile { Rules = [new PolicyRule(DocumentFamily.Pdf, MetadataKind.Author, new CleaningAction.Remove())] };
        // The policy built from a profile is expected to throw InvalidOperationException for a
        // kind with no matching rule, rather than yield Preserve or Remove.
        var policy = profile.ToPolicy();

        Assert.IsType<CleaningAction.Remove>(policy.GetAction(Pdf, MetadataKind.Author));
        Assert.Throws<InvalidOperationException>(() => policy.GetAction(Pdf, MetadataKind.Title));
    }

    [Fact]
    public void Keeps_everything_only_with_rules_that_all_preserve()
    {
        // An empty profile does not count as keeping everything. One Preserve rule does, and
        // adding a single Remove rule breaks it.
        Assert.False(new Profile().KeepsEverything());
        Assert.True(new Profile { Rules = [new PolicyRule(DocumentFamily.Word, MetadataKind.Author, new CleaningAction.Preserve())] }.KeepsEverything());
        Assert.False(new Profile
        {
            Rules =
            [
                new PolicyRule(DocumentFamily.Word, MetadataKind.Author, new CleaningAction.Preserve()),
                new PolicyRule(DocumentFamily.Word, MetadataKind.Title, new CleaningAction.Remove()),
            ],
        }.KeepsEverything());
    }

    [Fact]
    public void Password_resolver_answers_per_resource()
    {
        // The resolver is filled through its indexer and queried through the interface cast; a
        // resource never set gives null.
        var resolver = new PasswordResolver { [Docx] = "secret" };

        Assert.Equal("secret", ((IPasswordResolver)resolver).GetPassword(Docx));
        Assert.Null(((IPasswordResolver)resolver).GetPassword(Pdf));
    }

    [Fact]
    public void Tracked_change_and_comment_kinds_are_recognised()
    {
        Assert.True(MetadataKind.TrackedChangesAuthor.IsTrackedChanges());
        Assert.True(MetadataKind.CommentsDate.IsComments());
        Assert.False(MetadataKind.Author.IsComments());
    }
}
