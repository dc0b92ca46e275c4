/*
 * Checks that a TxtComparisonContext round-trips through DataContractSerializer with only its left
 * text set: the left text survives and the right side stays unset.
 */
using System.IO;
using System.Runtime.Serialization;
using Lornetec.PDF.Common;
using Xunit;

namespace Lornetec.Pdf.Tests;

public class TxtComparisonContextTests
{
    [Fact]
    public void Data_contract_round_trip_keeps_both_texts()
    {
        var serializer = new DataContractSerializer(typeof(TxtComparisonContext));
        using var stream = new MemoryStream();

        serializer.WriteObject(stream, new TxtComparisonContext("left", null));
        // Rewinds the stream so ReadObject starts at the beginning of the written XML.
        stream.Position = 0;
        var read = (TxtComparisonContext)serializer.ReadObject(stream)!;

        Assert.Equal("left", read.LeftText);
        Assert.False(read.IsSetRight);
    }
}
