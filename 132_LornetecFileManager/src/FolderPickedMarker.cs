/*
 * Acts as an input file that carries a picked folder's locator instead of real content, with a
 * fixed resource path and fixed names.
 */
using System;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.FileManager {
    public sealed class FolderPickedMarker : IInputFile, IEquatable<IInputFile> {
        private readonly IItemLocator folder_;
        public FolderPickedMarker(IItemLocator folder){
            folder_ = folder;
        }
        public IItemLocator Folder => folder_;
        public FileSource Source => FileSource.Managed;
        public string ResourcePath => "folder:picked";
        public FileName DisplayFileName => FileName.Parse("folder-picked");
        public FileName OriginalFileName => DisplayFileName;
        /// <summary>
        /// Equality ignores Folder, so two markers for different folders compare equal.
        /// </summary>
        public bool Equals(IInputFile? other) => other is FolderPickedMarker;
    }
}
