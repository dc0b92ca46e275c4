namespace Lornetec.Docx.Model.Content
{
    public partial class Header
    {
        /// <summary>
        /// An empty header that declares the default WordprocessingML namespaces, for a part
        /// that is missing or parses to nothing.
        /// </summary>
        public Header()
            : this(NamespaceDeclarations.Default)
        {
        }
    }
}
