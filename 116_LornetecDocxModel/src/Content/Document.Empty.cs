namespace Lornetec.Docx.Model.Content
{
    public partial class Document
    {
        /// <summary>
        /// An empty document that declares the default WordprocessingML namespaces, for a part
        /// that is missing or parses to nothing.
        /// </summary>
        public Document()
            : this(NamespaceDeclarations.Default)
        {
        }
    }
}
