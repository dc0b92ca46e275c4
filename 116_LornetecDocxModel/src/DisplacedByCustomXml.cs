/*
 * Tells whether custom XML displaces a mark forward or backward.
 */
namespace Lornetec.Docx.Model;

public enum DisplacedByCustomXml
{
    Next,
    Prev,
}
