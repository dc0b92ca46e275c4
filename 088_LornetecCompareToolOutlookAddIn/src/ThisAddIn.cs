using System;
using System.Reflection;
using Lornetec.CompareTool.AddIn.Common;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lornetec.CompareTool.OutlookAddIn
{
    /// <summary>
    /// The add-in Outlook loads through the VSTO runtime: keeps Outlook from flagging it as slow to
    /// start, records the loaded version, and hands Outlook the ribbon.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// Set by RibbonAddin.Ribbon_Load; invalidated when the explorer selection changes so the
        /// Lornetec tab's visibility is asked for again.
        /// </summary>
        internal static IRibbonUI m_Ribbon;

        internal Outlook.Application Application;

        private Outlook.Explorer m_Explorer;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Outlook.Application>(typeof(Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        protected override void FinishInitialization()
        {
            this.Startup += ThisAddIn_Startup;
            this.Shutdown += ThisAddIn_Shutdown;
            this.OnStartup();
        }

        /// <summary>
        /// Outlook asks for the ribbon once; RibbonAddin handles all its callbacks.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new RibbonAddin();
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            AddInUtils.FixStartupTimes(AddInUtils.VstoOfficeApp.Outlook);
            AddInUtils.SetAddinLastLoaded(AddInUtils.VstoOfficeApp.Outlook, Assembly.GetExecutingAssembly().GetName().Version);

            // Kept in a field so the COM wrapper, and with it the event subscription, stays alive.
            m_Explorer = this.Application.ActiveExplorer();
            if (m_Explorer != null)
                m_Explorer.SelectionChange += Explorer_SelectionChange;
        }

        private void Explorer_SelectionChange()
        {
            m_Ribbon?.Invalidate();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            if (m_Explorer != null)
                m_Explorer.SelectionChange -= Explorer_SelectionChange;
            m_Explorer = null;
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
    }

    /// <summary>
    ///   Represents the collection of ribbons in the add-in; the add-in's ribbon is XML (RibbonAddin), so it holds none.
    /// </summary>
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) :
                base(factory)
        {
        }
    }
}
