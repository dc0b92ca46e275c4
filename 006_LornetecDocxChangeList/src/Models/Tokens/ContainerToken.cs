using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    /// <summary>
    /// Base for pieces that hold children; nesting can go to any depth through ChildTokens.
    /// </summary>
    internal abstract record ContainerToken : Token
    {
        protected ContainerToken(TokenId Id, TokenType Type, TokenId ParentId, ImmutableList<Token> ChildTokens, Revision? Revision = null, ImmutableList<SimpleRegion>? Region = null) :
            base(Id, Type, ParentId, Revision, Region)
        {
            this.ChildTokens = ChildTokens;
        }
        
        public ImmutableList<Token> ChildTokens { get; init; }

        /// <summary> Recursively select all descendant tokens (excluding self). </summary>
        public IEnumerable<Token> Descendants() => DescendantsAndSelf().Skip(1);

        /// <summary> Recursively select all descendant tokens, including self. </summary>
        public override IEnumerable<Token> DescendantsAndSelf(params TokenType[] excluding) =>
            DescendantsAndSelfWithDepthLevel(excluding).Select(t => t.Item1);

        /// <summary> Recursively select all descendant tokens, including self, along with which level
        /// they were found at (with self as level 0) </summary>
        public IEnumerable<(Token, int)> DescendantsAndSelfWithDepthLevel(params TokenType[] excluding)
        {
            // An explicit stack walks deep nesting without recursion, and with it without running
            // out of call stack.
            var stack = new Stack<(Token, int)>();
            stack.Push((this, 0));

            while (stack.Any())
            {
                var (next, level) = stack.Pop();

                // An excluded token is skipped along with its whole subtree, since its children
                // are never pushed; excluding this token's own type yields nothing.
                if (next.Type.IsAnyOf(excluding)) continue;
                
                yield return (next, level);

                if (next is ContainerToken containerToken)
                {
                    // Children are pushed in reverse so the first child is popped first, giving
                    // document (pre-order) order. For children A, B the order is A, A's
                    // descendants, then B.
                    foreach (var child in containerToken.ChildTokens.Reverse())
                    {
                        // Each child is one level below its parent, so direct children are level
                        // 1.
                        stack.Push((child, level + 1));
                    }
                    next = null;
                }
            }
        }
    }
}
