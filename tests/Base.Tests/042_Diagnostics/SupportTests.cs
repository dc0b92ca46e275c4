/*
 * Covers small support helpers: log sanitising of tokens and file paths, two exception types,
 * parsing of a protocol handler's command line, building the compare IPC URI, and two numeric
 * routines, a simplex minimiser and a kernel density estimate. Each test calls one static helper
 * or constructor and checks its output directly, and no test shares state with another.
 */
using System;
using System.IO;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Ipc;
using Lornetec.Utilities.NetStandard.Logging;
using Lornetec.Utilities.NetStandard.Stats;
using Xunit;

namespace Lornetec.Base.Tests;

public class SupportTests
{
    [Fact]
    public void SanitizeToken_keeps_only_a_short_prefix()
    {
        Xunit.Assert.Equal("abcd***", LogSanitizer.SanitizeToken("abcdefghijkl"));
        Xunit.Assert.Equal("***", LogSanitizer.SanitizeToken("abc"));
        Xunit.Assert.Equal("<none>", LogSanitizer.SanitizeToken(null));
    }

    [Fact]
    public void LogFilePath_neutralises_line_breaks()
    {
        // The "\n" inside the path becomes "_", so a file name cannot split a log entry across
        // lines.
        Xunit.Assert.Equal(@"C:\a_b.docx", LogSanitizer.LogFilePath("C:\\a\nb.docx"));
        // The extension-method form does the same for "\r".
        Xunit.Assert.Equal("x_y.pdf", "x\ry.pdf".SanitizeFilePath());
    }

    [Fact]
    public void LornetecIoException_wrapping_keeps_message_and_is_an_IOException()
    {
        var inner = new UnauthorizedAccessException("denied");
        // Wrapping keeps the inner exception's message and reference, while the result can still
        // be caught as IOException.
        IOException ex = new LornetecIoException(inner);
        Xunit.Assert.Equal("denied", ex.Message);
        Xunit.Assert.Same(inner, ex.InnerException);
    }

    [Fact]
    public void InvalidCaseException_names_the_value()
    {
        var ex = new InvalidCaseException(DayOfWeek.Monday);
        Xunit.Assert.Contains("Monday", ex.Message);
        Xunit.Assert.Equal(DayOfWeek.Monday, ex.Value);
    }

    /// <summary>
    /// A quoted executable path is returned without its quotes, and the "%1" argument is dropped.
    /// An unquoted path ends at the first space.
    /// </summary>
    [Theory]
    [InlineData("\"C:\\Program Files\\Lornetec\\Lornetec.exe\" \"%1\"", "C:\\Program Files\\Lornetec\\Lornetec.exe")]
    [InlineData("C:\\Tools\\app.exe %1", "C:\\Tools\\app.exe")]
    public void ProtocolHandlerCommand_parses_executable(string command, string expected)
    {
        Xunit.Assert.True(ProtocolHandlerCommand.TryParseExecutablePath(command, out var path));
        Xunit.Assert.Equal(expected, path);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("   ")]
    [InlineData("\"C:\\unterminated.exe")]
    public void ProtocolHandlerCommand_rejects_unusable_commands(string? command)
    {
        // Unparseable commands (null, blank, or with an unclosed quote) yield false.
        // IsExecutableMissing also returns false for them, so they are not reported as a missing
        // executable.
        Xunit.Assert.False(ProtocolHandlerCommand.TryParseExecutablePath(command, out _));
        Xunit.Assert.False(ProtocolHandlerCommand.IsExecutableMissing(command));
    }

    [Fact]
    public void ComparePair_puts_file_on_the_requested_side()
    {
        // With side Right the path goes under the "new" query key. "/" and the space are
        // percent-encoded as %2F and %20, and the source tag is passed through.
        var uri = LornetecIpcUri.ComparePair("/tmp/a b.docx", ComparePairSide.Right, "word");
        Xunit.Assert.Equal("compare", uri.Host);
        Xunit.Assert.Contains("new=%2Ftmp%2Fa%20b.docx", uri.OriginalString);
        Xunit.Assert.Contains("source=word", uri.OriginalString);
    }

    [Fact]
    public void Simplex_finds_minimum_of_parabola()
    {
        // The parabola's minimum is at x = 0.3, and the result must land within 0.001 of it.
        double min = Simplex.ArgMin(x => (x - 0.3) * (x - 0.3), 0.0, 0.1, 1e-6, 200);
        Xunit.Assert.InRange(min, 0.299, 0.301);
    }

    [Fact]
    public void KernelDensity_has_a_trough_between_two_clusters()
    {
        // Two tight clusters sit around 0 and 1, and the estimated density midway between them
        // must be lower than at either cluster.
        var samples = new[] { 0.0, 0.01, -0.01, 0.02, 1.0, 1.01, 0.99, 0.98 };
        var density = KernelDensity.GetApproxProportionalDensity(samples);
        Xunit.Assert.True(density(0.5) < density(0.0));
        Xunit.Assert.True(density(0.5) < density(1.0));
    }
}
