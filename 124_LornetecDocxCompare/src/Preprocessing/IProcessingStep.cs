using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Preprocessing {
    /// <summary>
    ///     Used as an interface for the initial file processing step (where things are set up to be compared)
    ///     as well as the last step where they are returned to the expected state. It's essentially a pre-process
    ///     and a post-process operation.
    /// </summary>
    internal interface IProcessingStep {
        /// <summary>
        ///     The preprocess operation to run.
        /// </summary>
        void Preprocess(DocxDocument document);

        /// <summary>
        ///     The postprocess operation to run.
        /// </summary>
        void Postprocess(DocxDocument document);
    }
}
