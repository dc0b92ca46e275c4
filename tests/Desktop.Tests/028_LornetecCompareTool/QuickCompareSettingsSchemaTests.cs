using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.Dms;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The Quick Compare settings the web settings page reads and writes.
/// </summary>
public sealed class QuickCompareSettingsSchemaTests
{
    [Fact]
    public void Every_offered_core_action_is_one_the_action_setter_accepts()
    {
        var offered = QuickCompareSettingsSchema.CreateSettings()
            .Single(s => s.StateKey == "quickCompare.availableActions");

        var values = ((IEnumerable<object>)offered.GetValue()!)
            .Select(a => (string)a.GetType().GetProperty("Value")!.GetValue(a)!)
            .ToList();

        // The setter stores an action only when its value names an ExporterId, ignoring case.
        Assert.All(values, v => Assert.True(Enum.TryParse<ExporterId>(v, true, out _), v));
    }
}
