using System.Collections.Generic;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Interface for a file that can be compared
    /// </summary>
    public interface ICompareFile
    {
        /// <summary>
        /// The file path of the file
        /// </summary>
        FilePath FilePath { get; }

        /// <summary>
        /// Metadata for the file
        /// </summary>
        Dictionary<MetadataKey, string> Metadata { get; }
    }
}
