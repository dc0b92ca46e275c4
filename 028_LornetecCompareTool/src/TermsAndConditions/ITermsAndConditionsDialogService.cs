/*
 * Launches the terms dialog and raises an event when the user accepts.
 */
using System;

namespace Lornetec.CompareTool.TermsAndConditions
{
    public interface ITermsAndConditionsDialogService
    {
        void Launch();
        event EventHandler OnUserAcceptedTheTerms;
    }
}
