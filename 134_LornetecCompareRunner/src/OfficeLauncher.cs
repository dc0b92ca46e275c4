/*
 * Sends a comparison of two files to the matching Office application. Word goes through the
 * injected WordApi, PowerPoint through a new PowerPointApi, and Excel through the injected
 * spreadsheet comparer. LaunchOfficeCompare first checks LauncherRules, then tests the pair's
 * types in the order Word, PowerPoint, Excel.
 */
using System;
using Lornetec.Office.Excel;
using Lornetec.Office.PowerPoint;
using Lornetec.Office.Word;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using LornetecDiagnostics = Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CompareRunner
{
    public class OfficeLauncher
    {
        private readonly ISpreadsheetCompare _spreadsheetCompare;
        private readonly WordApi _wordApi;

        public OfficeLauncher(ISpreadsheetCompare spreadsheetCompare, WordApi wordApi)
        {
            _spreadsheetCompare = spreadsheetCompare;
            _wordApi = wordApi;
        }

        public void LaunchOfficeCompare(string olderFile, string newerFile)
        {
            // Rejects pairs the rules don't accept before any dispatch, so the branches below only
            // see accepted pairs.
            if (!LauncherRules.CanCompareWithOffice(olderFile, newerFile))
            {
                throw new InvalidOperationException("We can only compare two Word files, two PowerPoint files, or two Excel files using Office.");
            }

            // Word is tested first, so a pair that would also match a later check goes to Word.
            if (olderFile.IsConvertableToWord() && newerFile.IsConvertableToWord())
            {
                LaunchWordCompare(olderFile, newerFile);
            }
            else if (olderFile.IsPowerPointPresentation() && newerFile.IsPowerPointPresentation())
            {
                LaunchPptCompare(olderFile, newerFile);
            }
            else if (olderFile.IsExcelWorkbook() && newerFile.IsExcelWorkbook())
            {
                _spreadsheetCompare.RunSpreadsheetCompare(olderFile, newerFile);
            }
            else
            {
                // Reached only if LauncherRules accepts a pair that none of the three type checks
                // matches; the assert reports that mismatch in diagnostics, and the throw still
                // stops the call.
                LornetecDiagnostics.Assert.That(false, "We should have already thrown an exception.");

                throw new InvalidOperationException("We can only compare two Word files, two PowerPoint files, or two Excel files using Office.");
            }
        }

        private void LaunchWordCompare(string a, string b)
            => _wordApi.LaunchComparison(a, b);

        /// <summary>
        /// Static, and builds a new PowerPointApi on each call, whereas Word reuses the injected
        /// instance.
        /// </summary>
        private static void LaunchPptCompare(string a, string b)
            => new PowerPointApi().LaunchComparison(a, b);
    }
}
