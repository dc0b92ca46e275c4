/*
 * Event data carrying an OcrUiOption value, fixed at construction and exposed read-only as
 * NewOption.
 */
using System;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.SettingsUi;

public class DefaultOcrChangedEventArg : EventArgs
{
    public DefaultOcrChangedEventArg(OcrUiOption newOption)
    {
        NewOption = newOption;
    }

    public OcrUiOption NewOption { get; }
}
