/*
 * Tests whether text transliterates through Unidecode to a non-empty ASCII string that contains no
 * '*' or '-' characters.
 */
using System.Linq;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  internal static class TransliterationChecks
  {
    private static bool IsAscii(char character)
    {
      return character <= 127;
    }

    private static bool IsNotStarOrHyphen(char character)
    {
      return character != '*' && character != '-';
    }

    public static bool HasMeaningfulAsciiTransliteration(string text)
    {
      var translation = Unidecode.NET.Unidecoder.Unidecode(text);
      // Null or empty transliteration returns false. The assert only checks that Unidecode's
      // output is all ASCII and does not change the result.
      if (!translation.IsNullOrEmpty())
      {
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
          translation.Select(IsAscii).All(),
          "translation.Select(IsAscii).All()");

        return translation.All(IsNotStarOrHyphen);
      }

      return false;
    }
  }
}
