namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// The current output location for a side of the diff. 
    /// </summary>
    public class DelInsProcessingState
    {
        /// <summary>
        /// These are lengths already consumed from each side of the diff.
        /// </summary>
        public int LeftTextProcessedLen { get; set; }
        public int RightTextProcessedLen { get; set; }
        public string CurrentDeletedText { get; set; }
        public string CurrentInsertedText { get; set; }
        public bool LeftVisible { get; set; }
        public bool RightVisible { get; set; }
        
        /// <summary>
        /// Format: {MoveId}
        /// </summary>
        public int? MoveId { get; set; }
        /// <summary>
        /// A move is identified only by MoveId having a value.
        /// </summary>
        public bool IsMove => MoveId != null;


    }
}
