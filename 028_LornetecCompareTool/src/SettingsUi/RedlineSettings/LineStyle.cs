/*
 * Pairs an underline style with a strikethrough style as one value.
 */
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public record LineStyle(UnderlineStyle Underline, StrikethroughStyle Strikethrough);
