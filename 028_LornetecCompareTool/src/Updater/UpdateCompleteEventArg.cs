/*
 * Event data holding one semantic version, set only through the constructor and exposed read-only.
 */
using System;
using NuGet.Versioning;

namespace Lornetec.CompareTool.Updater
{
    public class UpdateCompleteEventArg : EventArgs
    {
        private readonly SemanticVersion _version;

        public SemanticVersion Version
        {
            get { return _version; }
        }

        public UpdateCompleteEventArg(SemanticVersion version)
        {
            _version = version;
        }
    }
}
