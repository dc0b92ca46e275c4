/*
 * Loads XML files embedded in this assembly. The file name is prefixed with a fixed namespace
 * string to form the manifest resource name. Each GetXElement call opens a fresh stream and
 * disposes it after parsing.
 */
using System.IO;
using System.Reflection;

using Lornetec.Xml;

namespace Lornetec.Docx.Format.Templates;

public class Template
{
    private readonly Assembly _assembly;
    private readonly string _fileName;
    private string GetResource() => _fileName;

    private string _name => "Lornetec.Docx.Format.Templates." + GetResource();

    public Template(string filename)
    {
        _assembly = typeof(Template).Assembly;
        _fileName = filename;
    }

    public Stream GetStream()
    {
        Stream? stream = _assembly.GetManifestResourceStream(_name);
        if (stream == null)
        {
            // A wrong file name or an unembedded file ends up here rather than returning null.
            throw new DocxDocumentException("no resource at " + _name);
        }
        return stream;
    }

    public XElement GetXElement()
    {
        using (var stream = GetStream())
        {
            return XElement.Load(stream);
        }
    }
}
