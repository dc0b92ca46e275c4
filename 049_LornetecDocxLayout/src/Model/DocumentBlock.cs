/*
 * Declares an abstract record that serves as the base for document blocks and derives from Node.
 */
namespace Lornetec.Docx.Layout.Model;

public abstract record DocumentBlock : Node;
