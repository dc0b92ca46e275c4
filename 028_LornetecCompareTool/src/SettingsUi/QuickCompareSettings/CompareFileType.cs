/*
 * Document types offered in quick compare settings. Each member carries a Description attribute
 * with its display text, and Default comes first, so it is zero and labelled as letting the tool
 * choose.
 */
using System.ComponentModel;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings
{
    public enum CompareFileType
    {
        [Description( "Choose for me" )] 
        Default,
        
        [Description( "Original Document" )]
        Original,
        
        [Description( "Modified Document" )]
        Modified,
        
        [Description( "Lornetec Track Changes Document" )]
        TrackChanges,
        
        [Description( "Lornetec Changed Pages Document" )]
        ChangedPages,
        
        /// <summary>
        /// The PDF and DOCX redline outputs are separate members that share one base label.
        /// </summary>
        [Description( "Lornetec Redline Document (PDF)" )]
        Redline,
        
        [Description( "Lornetec Redline Document (DOCX)" )]
        RedlineDocx,
        
        [Description( "Lornetec Side By Side Document" )]
        SideBySide,

        [Description( "Lornetec Departures List Document" )]
        DeparturesTable
    }
}
