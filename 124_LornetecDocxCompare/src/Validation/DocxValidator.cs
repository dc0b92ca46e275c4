/*
 * Validates one .docx file with the Open XML SDK validator and returns its errors in reduced form.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Lornetec.Utilities.NetStandard;
using System;
using System.IO;
using System.Linq;

namespace Lornetec.Docx.Compare.Validation
{
  public static class DocxValidator
  {
    /// <summary>
    /// We use this function to check if the compared Docxs are useable in Word.
    /// </summary>
    public static ValidationResult Run(string filePath)
    {
      OpenSettings openSettings = new OpenSettings {
        AutoSave = false,
        MaxCharactersInPart = 0, // no restrictions
      };

      var bytes = FileUtils.ReadBytesOfFileWithoutLock(filePath);
      // An empty file is reported as valid, with no errors, instead of being handed to the package
      // reader.
      if (bytes.Length == 0)
      {
        return new ValidationResult(Array.Empty<ValidationErrorInfoLite>());
      }
      // The file contents are copied into a resizable memory stream, so opening the package for
      // editing works on that copy and never writes back to the file.
      var stream = new MemoryStream(bytes.Length);
      stream.Write(bytes, 0, bytes.Length);
      using (var doc = WordprocessingDocument.Open(stream, true, openSettings))
      {
        var validator = new OpenXmlValidator() { MaxNumberOfErrors = 0 };
        var errors = validator.Validate(doc);
        return new ValidationResult(errors.Select(ValidationErrorInfoLite.From));
      }
    }
  }
}
