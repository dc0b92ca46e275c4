/*
 * Exception type raised by the processor; only code in this assembly can construct it.
 */
using System;

namespace Lornetec.Docx.Processor.Utility;

public class OpenXmlPowerToolsException : Exception
{
    internal OpenXmlPowerToolsException(string message)
            : base(message)
    {
    }
}
