/*
 * Pairs an edit carrying labeled text elements with a file name, both fixed at construction and
 * exposed through read-only properties.
 */
namespace Lornetec.PDF.Compare
{
    public class EditWithFileName
    {
        private readonly EditWithLabeledTextElements _edit;
        private readonly string _filename;

        public EditWithLabeledTextElements Edit
        {
            get { return _edit; }
        }

        public string Filename
        {
            get { return _filename; }
        }

        public EditWithFileName(EditWithLabeledTextElements edit, string filename)
        {
            _edit = edit;
            _filename = filename;
        }
    }
}
