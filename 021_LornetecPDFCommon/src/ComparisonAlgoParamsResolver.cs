/*
 * Merges the flags a caller asks for with the server-side three-way settings from
 * ComparisonAlgoConfig. The result is the set of parameters a comparison actually runs with.
 * GetEffectiveParams resolves each flag through ResolveFlag, which logs every decision at debug
 * level, and returns a fresh ComparisonAlgoParams.
 */
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.PDF.Common
{
    public class ComparisonAlgoParamsResolver
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ComparisonAlgoParamsResolver));
        private readonly ComparisonAlgoConfig _mBackendConfig;

        public ComparisonAlgoParamsResolver(ComparisonAlgoConfig backendConfig)
        {
            this._mBackendConfig = backendConfig;
        }

        public ComparisonAlgoParams GetEffectiveParams(ComparisonAlgoParams incomingParams)
        {
            incomingParams = incomingParams.AssertNotNull();
            var includeMatchesResolved = ResolveFlag(incomingParams.IncludeMatches, this._mBackendConfig.includeMatches, nameof(incomingParams.IncludeMatches));
            var includeStyleChangesResolved = ResolveFlag(incomingParams.IncludeStyleChanges, this._mBackendConfig.includeStyleChanges, nameof(incomingParams.IncludeStyleChanges));
            var detectTablesResolved = ResolveFlag(incomingParams.DetectTables, this._mBackendConfig.detectTables, nameof(incomingParams.DetectTables));
            var outputChangesV2PlusResolved = ResolveFlag(incomingParams.OutputChangesV2Plus, this._mBackendConfig.outputChangesV2Plus, nameof(incomingParams.OutputChangesV2Plus));
            var enableHeaderFooterDetectionResolved = ResolveFlag(incomingParams.EnableHeaderFooterDetection, this._mBackendConfig.enableHeaderFooterDetection, nameof(incomingParams.EnableHeaderFooterDetection));
            var useCvsReadingOrderResolved = ResolveFlag(incomingParams.UseCvsReadingOrder, this._mBackendConfig.useCvsReadingOrder, nameof(incomingParams.UseCvsReadingOrder));
            var enableMovesResolved = ResolveFlag(incomingParams.EnableMoves, this._mBackendConfig.enableMoves, nameof(incomingParams.EnableMoves));
            var enableTrackChanges = ResolveFlag(incomingParams.EnableTrackChanges, this._mBackendConfig.enableTrackChanges, nameof(incomingParams.EnableTrackChanges));
            return new ComparisonAlgoParams(
                includeMatchesResolved,
                includeStyleChangesResolved,
                detectTablesResolved,
                true,
                outputChangesV2PlusResolved,
                enableHeaderFooterDetectionResolved,
                useCvsReadingOrderResolved,
                enableMovesResolved,
                enableTrackChanges);
        }

        /// <summary>
        /// The server-side value wins unless it is Inactive. Example: a caller sends EnableMoves
        /// true. With config Inactive (its default) the result is true; with Default it is false;
        /// with Enabled it is true. Values outside the three named cases also keep the incoming
        /// flag.
        /// </summary>
        public bool ResolveFlag(bool incoming, Enabled threeWay, string flagName)
        {
            bool toReturn;
            switch (threeWay)
            {
                // Default forces false instead of passing the caller's value through. So
                // includeMatches, includeStyleChanges and detectTables, whose configuration
                // default is Default, come out false unless the configuration sets Enabled or
                // Inactive.
                case Enabled.Default: toReturn = false; break;
                case Enabled.Enabled: toReturn = true; break;
                case Enabled.Inactive: toReturn = incoming; break;
                default: toReturn = incoming; break;
            }

            var msg =
                $"{flagName} flag resolved to [{toReturn}], incoming was: [{incoming}], server-side was: [{threeWay}]";
            log.Debug(msg);
            return toReturn;
        }
    }
}
