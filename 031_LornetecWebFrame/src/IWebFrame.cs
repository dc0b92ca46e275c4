using Lornetec.WebFrame;

namespace Lornetec.WebFrame
{
    /// <summary>
    /// Describes a WebFrame-hosted application. Lets the launch path and the
    /// pre-warm registry talk about applications without referencing concrete
    /// implementations.
    /// </summary>
    public interface IWebFrame
    {
        /// <summary>The CEF host wrapping this app's UI.</summary>
        IWebFrameHost Host { get; }

        /// <summary>Display name of the application.</summary>
        string DisplayName { get; }
    }
}
