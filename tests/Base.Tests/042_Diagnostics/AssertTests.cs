/*
 * Checks the assertion helpers and the debug-only runner: LAssert.That with a plain or lazy
 * condition, Known and IsNotNull for null checks, and ExecutionFlags.RunDebug. A failing check
 * must raise AssertionFailedException, and its message carries the given text, the condition's
 * source text or the checked value's name. The RunDebug test changes the process-wide flags in
 * ExecutionFlags.Instance, so it saves them first and restores them in a finally block.
 */
using System;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Xunit;
using LAssert = Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Base.Tests;

public class AssertTests
{
    [Fact]
    public void That_passes_when_condition_holds()
    {
        LAssert.That(1 + 1 == 2, "1 + 1 == 2");
    }

    [Fact]
    public void That_throws_with_message_when_condition_fails()
    {
        // The message must contain the description passed as the second argument.
        var ex = Xunit.Assert.Throws<AssertionFailedException>(() => LAssert.That(false, "left != null"));
        Xunit.Assert.Contains("left != null", ex.Message);
    }

    [Fact]
    public void That_without_message_reports_the_expression()
    {
        int count = 3;
        // Only the condition is passed, yet the message must still contain "count == 4", so the
        // report is built from the condition's source text, not from its value.
        var ex = Xunit.Assert.Throws<AssertionFailedException>(() => LAssert.That(count == 4));
        Xunit.Assert.Contains("count == 4", ex.Message);
    }

    [Fact]
    public void That_with_lazy_condition_throws_when_it_returns_false()
    {
        // The lambda overload evaluates the delegate, and a false result fails just like a false
        // bool.
        Xunit.Assert.Throws<AssertionFailedException>(() => LAssert.That(() => false, "lazy"));
    }

    [Fact]
    public void Known_throws_for_null_and_names_the_value()
    {
        object? subpath = null;
        // The message must name the variable, "subpath", not just report a null; the non-null call
        // after it must return without throwing.
        var ex = Xunit.Assert.Throws<AssertionFailedException>(() => LAssert.Known(subpath));
        Xunit.Assert.Contains("subpath", ex.Message);
        LAssert.Known(new object());
    }

    [Fact]
    public void IsNotNull_throws_for_null()
    {
        // The first argument is the name used in the report; an empty array counts as present, and
        // only null fails.
        Xunit.Assert.Throws<AssertionFailedException>(() => LAssert.IsNotNull("pages", null));
        LAssert.IsNotNull("pages", Array.Empty<int>());
    }

    [Fact]
    public void RunDebug_runs_only_when_debug_methods_are_on()
    {
        // The flags are global state, and without the restore in finally later tests would run
        // with whatever values this test left behind.
        var before = ExecutionFlags.Instance;
        try
        {
            var ran = 0;
            // The arguments are (run asserts, run debug methods), as the restore call shows. Debug
            // methods are off here, so the first delegate is skipped and ran ends at 1 after the
            // second call.
            ExecutionFlags.Overwrite(true, false);
            ExecutionFlags.RunDebug(() => ran++);
            ExecutionFlags.Overwrite(true, true);
            ExecutionFlags.RunDebug(() => ran++);
            Xunit.Assert.Equal(1, ran);
        }
        finally
        {
            ExecutionFlags.Overwrite(before.RunAsserts, before.RunDebugMethods);
        }
    }
}
