/*
 * Tells whether an embedded object is an image or something else.
 */
namespace Lornetec.Docx.Model.Content;

public enum WObjectType
{
    Image,
    Other,
}
