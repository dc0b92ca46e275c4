using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One window-level OS drag session began (first enter) over the app window.
/// Surfaces create vocabulary immediately so a cross-input drag (external →
/// right-input) gets drop-style feedback the instant it starts, like matter-open drops.</summary>
public sealed record WindowFilesDraggingEvent
{
    /// <summary>Every OS file under the pointer at drag start (≥1 — the bridge only emits for
    /// file drags, including directory paths exactly as the OS reports them).</summary>
    [JsonPropertyName("sources")] public required IReadOnlyList<NewSourceDto> Sources { get; init; }
}

/// <summary>One window-level OS file drop landed on the app window: the surface
/// navigates exactly like an app-drag `bind:source-drop`. Pairs with (completes) the
/// `window.files.dragging` drag-start event.</summary>
public sealed record WindowFilesDroppedEvent
{
    /// <summary>The dropped OS paths — the surface resolves them
    /// <c>api.sources.pick {paths}</c> exactly like a WebView-native app drop.</summary>
    [JsonPropertyName("files")] public required IReadOnlyList<DroppedFileDto> Files { get; init; }
}

/// <summary>Host → page (Bind 12.4.2): the OS main window's maximized state changed (the
/// host's `Resized` hook or a `window.toggleMaximize` echo) so the surface status bar can show
/// the restore glyph when maximized (`d/bind/shell/window-controls.js` mirrors it). Declared on
/// Linux right away so a later slice can land the binding without breaking the shape.</summary>
public sealed record WindowStateChangedEvent
{
    /// <summary>`true` when the main window is maximized; `false` when restored.</summary>
    [JsonPropertyName("maximized")] public required bool Maximized { get; init; }
}
