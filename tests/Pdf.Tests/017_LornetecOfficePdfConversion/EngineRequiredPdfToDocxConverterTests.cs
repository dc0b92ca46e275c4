/*
 * Checks that a converter built without an engine refuses to convert, throwing
 * InvalidOperationException with a fixed message.
 */
using System;
using Lornetec.OfficePdfConversion;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    public class EngineRequiredPdfToDocxConverterTests
    {
        [Fact]
        public void ConversionFailsWhenNoEngineWasChosen()
        {
            // The message is compared exactly, so changing its wording breaks this test.
            var e = Assert.Throws<InvalidOperationException>(() =>
                new EngineRequiredPdfToDocxConverter().ConvertFileToDocx("in.pdf", "out.docx"));
            Assert.Equal("The request carries no PDF-to-Word engine.", e.Message);
        }
    }
}
