/*
 * Groups paragraph content under an element whose name is chosen by the caller and whose w:val
 * attribute carries the direction string, serializing the children inside it.
 */
using Lornetec.Docx.Schema.XNames;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// <p>An element that specifies the direction in which a series of Complex Script characters in this document are displayed.</p>
    /// </summary>
    public partial class ReadingDir : DocxContentContainer, IParagraphContent
    {
        /// <summary>
        /// Supplied by the caller rather than fixed, so ToXElement writes whichever element name
        /// was given.
        /// </summary>
        private readonly XName _name;
        private readonly string _direction;

        public XName Name => _name;

        public string Direction => _direction;
        
        public ReadingDir(XName name, string direction, IEnumerable<IParagraphContent> content)
        {
            _name = name;
            _direction = direction;
            
            Add(content);
        }

        public IEnumerable<IParagraphContent> Content => Elements().Cast<IParagraphContent>();

        public override DocxContent Clone() => new ReadingDir(this);

        /// <summary>
        /// Same name and direction, but no children.
        /// </summary>
        public override DocxContentContainer CloneWithoutChildren() => new ReadingDir(Name, Direction, new IParagraphContent[0]);

        /// <summary>
        /// Direction is written verbatim as w:val, followed by each child's output in order;
        /// ToArray runs the children's serialization immediately.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part) =>
            new XElement(Name,
                new XAttribute(W.val, Direction),
                Elements().SelectMany(e => e.ToXElement(part)).ToArray()
            ).ToEnumerable();
    }
}
