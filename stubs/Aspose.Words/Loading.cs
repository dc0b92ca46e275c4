// Stand-in for Aspose.Words (package not served): load options and loading progress.
namespace Aspose.Words
{
    public enum LoadFormat
    {
        Auto,
        Doc,
        Docx,
        Docm,
        Rtf,
        Odt,
        Html,
        Pdf,
        Text,
    }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadOptions()
        {
        }

        public string? Password { get; set; }

        public LoadFormat LoadFormat { get; set; } = LoadFormat.Auto;

        public IDocumentLoadingCallback? ProgressCallback { get; set; }

        /// <summary>The encoding of HTML or plain-text input; null lets the document's own declaration (or LibreOffice) decide.</summary>
        public System.Text.Encoding? Encoding { get; set; }

        /// <summary>
        /// Asked about each external resource the document names (see ExternalResources.cs). The stand-in never
        /// fetches over the network: remote resources are refused even when the callback allows them.
        /// </summary>
        public IResourceLoadingCallback? ResourceLoadingCallback { get; set; }

        /// <summary>The stand-in raises no warnings, so this is never called.</summary>
        public IWarningCallback? WarningCallback { get; set; }
    }

    public interface IDocumentLoadingCallback
    {
        void Notify(DocumentLoadingArgs args);
    }

    public class DocumentLoadingArgs
    {
        internal DocumentLoadingArgs(double estimatedProgress)
        {
            this.EstimatedProgress = estimatedProgress;
        }

        /// <summary>Percent: 0 when loading starts, 100 when it ends.</summary>
        public double EstimatedProgress { get; }
    }
}
