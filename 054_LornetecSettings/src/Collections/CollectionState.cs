namespace Lornetec.Settings.Collections;

/// Whether a collection's content could be read; Readable content is
/// fit to show and edit.
public enum CollectionState { Readable, Unreadable, Newer }
