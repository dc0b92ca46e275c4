/*
 * Checks the JSON string and byte extensions and the camel-case enum converter. ToJson and
 * FromJson round-trip a plain class, byte input is read as UTF-8, and a top-level null is an error
 * rather than a null result. The decimal-limited writer rounds doubles. Holder's nullable enum
 * uses CamelCaseStringEnumConverter, which reads camel-case names and treats an empty string or
 * null as no value.
 */
using System.Runtime.Serialization;
using System.Text;
using Lornetec.Json;
using Xunit;

namespace Lornetec.Base.Tests;

public class JsonExtensionsTests
{
    private sealed class Sample
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    [Fact]
    public void ToJson_ThenFromJson_RoundTrips()
    {
        string json = new Sample { Name = "a", Value = 1.5 }.ToJson();

        var back = json.FromJson<Sample>();

        Assert.Equal("a", back.Name);
        Assert.Equal(1.5, back.Value);
    }

    [Fact]
    public void FromJson_Bytes_ReadsUtf8()
    {
        // "ü" takes more than one byte in UTF-8, so it reads back correctly only if the bytes are
        // decoded as UTF-8.
        var back = Encoding.UTF8.GetBytes("{\"Name\":\"ü\"}").FromJson<Sample>();
        Assert.Equal("ü", back.Name);
    }

    [Fact]
    public void FromJson_NullLiteral_Throws()
    {
        // A JSON null raises SerializationException instead of returning null.
        Assert.Throws<SerializationException>(() => "null".FromJson<Sample>());
    }

    [Fact]
    public void ToJsonWithDefaultDecimalPlacesLimit_RoundsToTwoPlaces()
    {
        string json = new Sample { Name = "x", Value = 3.14159 }.ToJsonWithDefaultDecimalPlacesLimit();
        // 3.14159 is written as 3.14, with two decimal places and no more.
        Assert.Contains("3.14", json);
        Assert.DoesNotContain("3.141", json);
    }
}

public class StringEnumConverterTests
{
    public enum Mode { FooBar }

    private sealed class Holder
    {
        [Newtonsoft.Json.JsonConverter(typeof(CamelCaseStringEnumConverter))]
        public Mode? Mode { get; set; }
    }

    [Fact]
    public void NullableEnum_EmptyStringReadsAsNull()
    {
        Assert.Null("{\"Mode\":\"\"}".FromJson<Holder>().Mode);
        // The camel-case name "fooBar" reads back as Mode.FooBar.
        Assert.Equal(Mode.FooBar, "{\"Mode\":\"fooBar\"}".FromJson<Holder>().Mode);
    }

    [Fact]
    public void NullableEnum_NullReadsAsNull()
    {
        Assert.Null("{\"Mode\":null}".FromJson<Holder>().Mode);
    }
}
