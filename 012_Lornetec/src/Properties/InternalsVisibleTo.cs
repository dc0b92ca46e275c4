using System.Runtime.CompilerServices;

// The dialog tools (085) use the dialog-response and selection parsers and the upload-profile builder.
[assembly: InternalsVisibleTo("Lornetec.Dms.Imanage.Tools")]
[assembly: InternalsVisibleTo("Lornetec.Dms.Tests")]
// The Windows drag-and-drop providers (034) build file descriptors through the internal constructor.
[assembly: InternalsVisibleTo("Lornetec.Dms.Windows")]
// The Avalonia dialogs and shells (089, 079, 004) use the dialog parsers, dialog URLs, loopback
// sign-in and the token manager the same way the dialog tools do.
[assembly: InternalsVisibleTo("Lornetec.Dms.Avalonia")]
[assembly: InternalsVisibleTo("Lornetec.Sweeper.UI.Shell.Dms")]
[assembly: InternalsVisibleTo("Lornetec.Bind.UI.Shell")]
