// Stand-in for the VSTO runtime (Microsoft.Office.Tools, not served): the add-in base class members the
// generated and hand-written add-in code uses. Inside Office the VSTO runtime creates the add-in, supplies
// the host items and calls Initialize, FinishInitialization and OnShutdown.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();
    }

    public class AddInBase
    {
        public AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            PrimaryCookie = primaryCookie;
            Identifier = identifier;
        }

        public string PrimaryCookie { get; }

        public string Identifier { get; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        /// <summary>Host items (the Office application object) come from the VSTO runtime in Office.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) =>
            throw new NotSupportedException($"The {type} host item '{primaryCookie}' is supplied by the VSTO runtime inside Office.");
    }
}
