/*
 * ErrorTelemetry.Describe turns an exception into a telemetry event. TelemetrySanitiser then
 * shapes it against ErrorTelemetry.Spec for one area. Only type names, frames, the HRESULT and
 * small checked fields come through, never the exception message. CodeNames holds the checks and
 * formats those fields depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Telemetry;
using Xunit;

namespace Lornetec.Common.Tests;

public class ErrorTelemetryTests
{
    /// <summary>
    /// Throwing and catching gives the exception a real stack trace, so this method's name shows up
    /// in "frames".
    /// </summary>
    private static Exception Thrown(Exception exception)
    {
        try
        {
            throw exception;
        }
        catch (Exception caught)
        {
            return caught;
        }
    }

    [Fact]
    public void Describe_UnwrapsASingleCauseAggregateAndNeverCarriesTheMessage()
    {
        // The IOException message looks like a file path. Test 340 confirms it appears in no
        // field.
        var exception = Thrown(new AggregateException(
            new IOException("C:\\private\\file.docx", new System.Net.Sockets.SocketException())));

        var described = ErrorTelemetry.Describe(exception, "compare", "DocxJob", handled: true);
        var shaped = TelemetrySanitiser.Sanitise(ErrorTelemetry.Spec("compare"), described, new byte[32]);

        Assert.Equal("System.AggregateException", shaped["type"]);
        // "inner" lists the causes below the top type, outer to inner, joined with '|'.
        Assert.Equal("System.IO.IOException|System.Net.Sockets.SocketException", shaped["inner"]);
        Assert.Equal("DocxJob", shaped["stage"]);
        Assert.Equal("true", shaped["handled"]);
        // The HRESULT is written as "0x" plus eight uppercase hex digits.
        Assert.Equal($"0x{exception.HResult:X8}", shaped["hresult"]);
        Assert.Contains("Lornetec.Common.Tests.ErrorTelemetryTests.Thrown", shaped["frames"]);
        Assert.DoesNotContain(shaped.Values, value => value.Contains("private"));
    }

    [Fact]
    public void Describe_DropsAStageOrCodeThatIsNotAnIdentifier()
    {
        // The area "elsewhere" is not the spec's "compare", so it becomes "other". "not an id!" is
        // not an identifier, so "stage" is dropped. The last argument supplies the "code" value.
        var described = ErrorTelemetry.Describe(new InvalidOperationException(), "elsewhere", "not an id!", false,
            _ => "Sync.Upload.Retry");
        var shaped = TelemetrySanitiser.Sanitise(ErrorTelemetry.Spec("compare"), described, new byte[32]);

        Assert.False(shaped.ContainsKey("stage"));
        Assert.Equal("Sync.Upload.Retry", shaped["code"]);
        Assert.Equal("other", shaped["area"]);
        Assert.Equal("false", shaped["handled"]);
    }

    [Fact]
    public void CodeNames_StripGenericArgumentsAndCheckIdentifiers()
    {
        // Generic arguments are dropped and only the backtick arity stays.
        Assert.Equal("System.Collections.Generic.List`1", CodeNames.Of(typeof(List<int>)).ToString());
        Assert.NotNull(CodeNames.Identifier("Sync.Upload.Retry"));
        // An underscore fails the identifier check. Three dotted parts pass and four fail.
        Assert.Null(CodeNames.Identifier("Sync_Upload"));
        Assert.Null(CodeNames.Identifier("a.b.c.d"));
        // Script rejects a name that starts with a digit.
        Assert.Null(CodeNames.Script("9lives"));
        // The unchecked cast is needed because 0x80004005 is above int.MaxValue.
        Assert.Equal("0x80004005", CodeNames.HResult(unchecked((int)0x80004005)).ToString());
    }
}
