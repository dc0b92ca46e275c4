/*
 * Thrown for an unsupported source/target extension pair. Either extension may be null, in which
 * case the message shows "unknown". Both values stay readable through From and To.
 */
using System;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare
{
    [Serializable]
    public class InvalidConversionException : Exception
    {
        private readonly FileExtension? from;
        private readonly FileExtension? to;

        public InvalidConversionException(FileExtension? from, FileExtension? to)
            : base($"Cannot convert from {from?.ToString() ?? "unknown"} to {to?.ToString() ?? "unknown"}.")
        {
            this.from = from;
            this.to = to;
        }

        public FileExtension? From => from;
        public FileExtension? To => to;
    }
}
