using System;
using System.Collections.Generic;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Disposable;


namespace Lornetec.FileManager {
    /// <summary>
    /// Exposes configuration needed by the file manager window.
    /// </summary>
    public class FileManagerWindowContext :LockableDisposableBase{
        private readonly IFileManagerConfig fileManagerConfig_;
        /// <summary>
        /// Stored without a null check, so a host that passes null gets a null callback back.
        /// </summary>
        private readonly Action<IEnumerable<IInputFile>> onDoneCallback_;
        /// <summary>
        /// Gets the file manager configuration.
        /// </summary>
          public IFileManagerConfig FileManagerConfig => fileManagerConfig_;

        /// <summary>
        /// Gets the host callback to invoke with the resulting input files.
        /// </summary>
           public Action<IEnumerable<IInputFile>> OnDoneCallback  => onDoneCallback_;
        
        /// <summary>
        /// Initializes a new instance from explicit values.
        /// </summary>
          public FileManagerWindowContext(IFileManagerConfig fileManagerConfig, Action<IEnumerable<IInputFile>> onDoneCallback){
            fileManagerConfig_ = fileManagerConfig;
            onDoneCallback_ = onDoneCallback;
        } 
        /// <summary>
        /// Nothing is released here because the window context holds only references whose lifetime
        /// belongs to the caller.
        /// </summary>
        protected override void PerformDispose(bool disposing) {}
    }
}
