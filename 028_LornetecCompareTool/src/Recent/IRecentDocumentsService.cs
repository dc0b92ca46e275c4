/*
 * Contract for recent-file lists from local storage and quick access, and for adding and clearing
 * entries. DataUpdated is a settable delegate property, not an event, so assigning it replaces
 * existing handlers.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Recent
{
    public interface IRecentDocumentsService
    {
        List<RecentFile> GetFromLocalStorage();

        List<RecentFile> GetFromQuickAccess();

        void ClearLocalStorage();

        void Add( List<RecentFile> filePaths );

        EventHandler DataUpdated { get; set; }
    }
}
