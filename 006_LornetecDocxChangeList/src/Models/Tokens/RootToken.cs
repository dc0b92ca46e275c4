/*
 * Top-level container token; it passes null as parent, so it has none.
 */
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record RootToken(TokenId Id, ImmutableList<Token> ChildTokens) : ContainerToken(Id, TokenType.Root, null, ChildTokens);
