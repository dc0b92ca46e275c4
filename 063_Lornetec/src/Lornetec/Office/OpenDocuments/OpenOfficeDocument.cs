/*
 * Immutable record of one open Office document: its host application, full name, short name and
 * whether it was the active one, all set once in the constructor and exposed read-only.
 */
namespace Lornetec.Office.OpenDocuments
{
    public sealed class OpenOfficeDocument
    {
        private readonly OfficeHost _host;
        private readonly string _fullName;
        private readonly string _name;
        private readonly bool _active;

        public OpenOfficeDocument(OfficeHost host, string fullName, string name, bool active)
        {
            _host = host;
            _fullName = fullName;
            _name = name;
            _active = active;
        }

        public OfficeHost Host => _host;

        public string FullName => _fullName;

        public string Name => _name;

        public bool Active => _active;
    }
}
