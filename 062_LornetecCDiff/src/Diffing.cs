using System.Diagnostics.Metrics;
using Lornetec.Collections;

namespace Lornetec.CDiff
{
    internal enum ChangeType
    {
        Match,
        Delete,
        Insert,
        /// <summary>
        /// Cut and Paste describe the two ends of a moved block, apart from a plain Delete and
        /// Insert.
        /// </summary>
        Cut,
        Paste
    }
    
    namespace LocalCleanup
    {
        enum MoveType
        {
            Cut,
            Paste
        }   
    }

    public enum LocalCleanupStrategy
    {
        // The behaviour before customizable strategies.
        CharacterLevel,
        
        // Invalidates Del/Ins parts that are just too short, or aren't a word.
        InvalidateWords,
        
        /// <summary>
        /// Nothing here shows how this differs from InvalidateWords.
        /// </summary>
        IdeographicLanguage,
    }
}
