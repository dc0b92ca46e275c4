using System;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;


namespace Lornetec.FileManager {
    /// <summary>
    /// Marks completion of a managed provider save operation.
    /// </summary>
    public sealed class SaveCompletedMarker : IInputFile, IEquatable<IInputFile> {
        /// <summary>
        /// Single instance used to signal completion. The marker is stateless, so sharing one instance avoids allocations.
        /// </summary>
        public static readonly SaveCompletedMarker Instance = new SaveCompletedMarker();
        /// <summary>
        /// The private constructor keeps Instance the only completion marker.
        /// </summary>
        private SaveCompletedMarker(){}
        public FileSource Source => FileSource.Managed;
        public string ResourcePath => "save:completed";
        public FileName DisplayFileName => FileName.Parse("save-completed");
        public FileName OriginalFileName => DisplayFileName;
        /// <summary>
        /// Every completion marker equals every other one, so a check such as Contains finds a
        /// completion signal whatever instance is used.
        /// </summary>
        public bool Equals(IInputFile? other) => other is SaveCompletedMarker;
    }
}
