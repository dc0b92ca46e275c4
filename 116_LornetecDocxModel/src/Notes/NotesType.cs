
/*
 * Closed set of four note kinds, each holding the string name passed to the base class.
 */
namespace Lornetec.Docx.Model.Notes
{
    public sealed class NotesType : Utilities.NetStandard.StringEnumeration
    {
        public static readonly NotesType Normal = new NotesType("normal");
        public static readonly NotesType Separator = new NotesType("separator");
        public static readonly NotesType ContinuationSeparator = new NotesType("continuationSeparator");
        public static readonly NotesType ContinuationNotice = new NotesType("continuationNotice");

        /// <summary>
        /// The private constructor means these four static fields are the only instances.
        /// </summary>
        private NotesType(string name) : base(name)
        {
        }
    }
}
