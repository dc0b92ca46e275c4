using System;

namespace Lornetec.FrontendBundle.FileManager
{
    /// <summary>
    /// Concrete implementation of callbacks TO the web-embedded FileManager.
    /// </summary>
    public class BridgeToFileManager : AbstractBridgeTo, IBridgeToFileManager
    {
        /// <summary>
        /// executeScript is the delegate the base class uses to run script in the embedded browser.
        /// </summary>
        public BridgeToFileManager(Action<string> executeScript) : base(executeScript)
        {
        }

        /// <summary>
        /// Sends the file manager setup to the browser through the base mount.
        /// </summary>
        public void Mount(IFileManagerConfig config)
        {
            base.Mount(config);
        }
    }
}
