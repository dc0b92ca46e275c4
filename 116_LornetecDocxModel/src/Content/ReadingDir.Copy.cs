using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    public partial class ReadingDir
    {
        /// <summary>
        /// Copies the element name, the direction and the content (content that already has a
        /// parent is cloned as it is added).
        /// </summary>
        protected ReadingDir(ReadingDir other)
            : this(other.Name, other.Direction, other.Content.ToList())
        {
        }
    }
}
