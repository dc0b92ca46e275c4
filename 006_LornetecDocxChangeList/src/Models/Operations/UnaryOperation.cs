using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Models.Operations;

/// <summary>
///     Represents either a deletion, insertion, or test formatting change.
/// </summary>
[Serializable]
internal sealed record UnaryOperation : IUnaryOperation
{
    /// <summary>
    ///     Constructor initializing a UnaryOperation with the specified type, author, and token.
    /// </summary>
    /// <param name="Type">The type of operation (e.g., Insertion, Deletion, Change).</param>
    /// <param name="Author">The name of the author responsible for the change.</param>
    /// <param name="Token">The text token associated with the operation.</param>
    public UnaryOperation(OperationType Type, string Author, Token Token)
    {
        // The parameters share the property names, so the this. qualifier is what sends each value
        // to the property and not back to the parameter.
        this.Type = Type;
        this.Author = Author;
        this.Token = Token;
    }

    /// <summary>
    ///     Gets the kind of change made to the text.
    /// </summary>
    public OperationType Type { get; init; }

    /// <summary>
    ///     Gets the name of the person who made a change to text.
    /// </summary>
    public string Author { get; init; }

    /// <summary>
    ///     Gets the text token that the change was made to.
    /// </summary>
    public Token Token { get; init; }

    /// <inheritdoc />
    public override string ToString()
        => $"{this.Type}<{this.Token.Type}> {((this.Token as TextToken)?.Text ?? string.Empty)}";

    /// <summary>
    ///     Deconstructs this operation into its type, author and token.
    /// </summary>
    public void Deconstruct(out OperationType Type, out string Author, out Token Token)
    {
        // The out parameters carry the property names, so these lines need the this. qualifier to
        // read the properties; the order Type, Author, Token matches the constructor for
        // positional patterns.
        Type = this.Type;
        Author = this.Author;
        Token = this.Token;
    }
}
