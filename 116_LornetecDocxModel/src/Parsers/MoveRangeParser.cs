/*
 * Turns the four move-range marker elements into start and end markers. Each start records the
 * open move range, with its name and id, in the ParseState passed to the constructor, and each end
 * clears it.
 */
using Lornetec.Docx.Model.Content.Custom;
using System.Collections.Generic;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    internal class MoveRangeParser : IParser
    {
        private readonly ParseState mParseState;

        public MoveRangeParser(ParseState state)
        {
            mParseState = state;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            // Every marker requires w:id, so an element without one fails here before its name is
            // checked.
            var id = MoveRangeId.From(element.Attribute(XNames.W.id).AssertNotNull().Value);

            switch (element.Name.LocalName)
            {
                case "moveFromRangeStart":
                case "moveToRangeStart":
                {
                    // The author falls back to "unknown" and the date may stay null, but w:name is
                    // required.
                    var user = element.Attribute(XNames.W.author)?.Value ?? "unknown";
                    var date = element.Attribute(XNames.W.date)?.Value;
                    var name = element.Attribute(XNames.W.name).AssertNotNull().Value;

                    mParseState.MoveRangeData = new MoveRangeData(name, id);

                    yield return element.Name == XNames.W.moveFromRangeStart
                        ? new MoveFromRangeStart(id, user, date, name)
                        : new MoveToRangeStart(id, user, date, name);
                    break;
                }
                case "moveFromRangeEnd":
                    // Both end kinds clear the open range without comparing ids, so any end closes
                    // whichever start came last.
                    mParseState.MoveRangeData = null;
                    yield return new MoveFromRangeEnd(id);
                    break;
                case "moveToRangeEnd":
                    mParseState.MoveRangeData = null;
                    yield return new MoveToRangeEnd(id);
                    break;
                default:
                    // Any other element name is rejected.
                    throw new System.ArgumentOutOfRangeException(nameof(element));
            }
        }
    }
}
