using Lornetec.Docx.Schema.XNames;
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    ///   <para>Represents the <c>w:ptab</c> element which is a positional tab.</para>
    ///
    ///   <para>See Section 2.3.3.22 "ptab (Absolute Position Tab Character) | ptab (Positional Tab)" of the Office Open XML File Formats Part 1</para>
    /// </summary>
    public class PTab : StyledDocxRunContent<PTab>, IRunContent, IParagraphContent
    {
        private readonly PTabAlignment _alignment;
        private readonly PTabRelativeTo _relativeTo;
        private readonly PTabLeader _leader;
        
        public PTabAlignment Alignment => _alignment;
        public PTabRelativeTo RelativeTo => _relativeTo;
        public PTabLeader Leader => _leader;
        
        public PTab(PTabAlignment alignment, PTabRelativeTo relativeTo, PTabLeader leader)
        {
            _alignment = alignment;
            _relativeTo = relativeTo;
            _leader = leader;
        }

        public PTab(PTab other) : base(other)
        {
            _alignment = other.Alignment;
            _relativeTo = other.RelativeTo;
            _leader = other.Leader;
        }

        public override DocxContent Clone() => new PTab(this);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var runProperties = GetStyledRun();
            
            // Enum names are lowercased (the leader only in its first letter, so MiddleDot is written
            // as "middleDot") to form the attribute values, so a member named Margin is written as
            // "margin"; members must be named to match the schema values.
            var relativeAttr = new XAttribute(W.relativeTo, RelativeTo.ToString().ToLowerInvariantQuiet());
            var alignmentAttr = new XAttribute(W.alignment, Alignment.ToString().ToLowerInvariantQuiet());
            var leaderAttr = new XAttribute(W.leader, LowerFirst(Leader.ToString()));
            
            // Attributes are written in the order alignment, relativeTo, leader, whatever order
            // the constructor takes them in.
            var ptab = new XElement(W.ptab, alignmentAttr, relativeAttr, leaderAttr);
        
            runProperties.Add(ptab);
            
            yield return runProperties.Wrap(Revision);
        }

        private static string LowerFirst(string name) =>
            name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
