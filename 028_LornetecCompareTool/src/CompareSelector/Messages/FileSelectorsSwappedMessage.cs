/*
 * Sealed, empty class with no members, so an instance carries only its type.
 */
namespace Lornetec.CompareTool.CompareSelector.Messages;

public sealed class FileSelectorsSwappedMessage
{
}
