using System.Runtime.CompilerServices;

// The dialog tools (085) use the dialog-response and selection parsers and the upload-profile builder.
[assembly: InternalsVisibleTo("Lornetec.Dms.Imanage.Tools")]
[assembly: InternalsVisibleTo("Lornetec.Dms.Tests")]
// The Windows drag-and-drop providers (034) build file descriptors through the internal constructor.
[assembly: InternalsVisibleTo("Lornetec.Dms.Windows")]
