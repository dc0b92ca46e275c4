namespace Lornetec.CompareTool.Shell;

/// <summary>Glyphs for the chrome-toolbar icons.</summary>
internal enum ToolbarIcon { PopOut, Logs, Settings, Help, Minimize, Maximize, Restore, Close }
