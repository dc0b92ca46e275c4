using System.Runtime.CompilerServices;

// The IPC parser and the command-line activation's exit codes are internal: the desktop tests use them directly.
[assembly: InternalsVisibleTo("Lornetec.Desktop.Tests")]
