// Stand-in for Aspose.Words (package not served): licence, warnings, exceptions and small enums.
using System.Xml.Linq;

namespace Aspose.Words
{
    /// <summary>
    /// The stand-in cannot verify Aspose's signature (it has no Aspose key), so it only accepts a
    /// stream holding a licence document (License with Data and a non-empty Signature) and refuses
    /// anything else; it never supplies or assumes a licence.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            XDocument xml;
            try
            {
                xml = XDocument.Load(stream);
            }
            catch (System.Xml.XmlException e)
            {
                throw new InvalidOperationException("The licence is not valid.", e);
            }

            var root = xml.Root;
            if (root?.Name.LocalName != "License" || root.Element("Data") == null || string.IsNullOrWhiteSpace(root.Element("Signature")?.Value))
                throw new InvalidOperationException("The licence is not valid.");
        }
    }

    public interface IWarningCallback
    {
        void Warning(WarningInfo info);
    }

    public class WarningInfo
    {
        internal WarningInfo(string description)
        {
            this.Description = description;
        }

        public string Description { get; }
    }

    public class IncorrectPasswordException : Exception
    {
        public IncorrectPasswordException(string message) : base(message)
        {
        }
    }

    public class FileCorruptedException : Exception
    {
        public FileCorruptedException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }
}

namespace Aspose.Words.Drawing
{
    public enum HorizontalAlignment
    {
        None,
        Left,
        Center,
        Right,
        Inside,
        Outside,
        Default = None,
    }
}
