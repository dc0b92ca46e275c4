/*
 * Fluent builder that collects flags in mutable fields and turns them into an immutable
 * ComparisonAlgoParams on Build. Callers start with Defaults, chain With* setters, then call
 * Build. Each setter returns the same builder, so all the calls change one instance.
 */
using JetBrains.Annotations;

namespace Lornetec.PDF.Common
{
    [PublicAPI]
    public class ComparisonAlgoParamsBuilder
    {
        private bool _mIncludeMatches;
        private bool _mIncludeStyleChanges;
        private bool _mDetectTables;
        private bool _mDetectBulletPoints;
        private bool _mOutputChangesV2Plus;
        private bool _mEnableHeaderFooterDetection;
        private bool _mUseCvsReadingOrder;
        private bool _mEnableMoves;

        /// <summary>
        /// Without this call every field stays false, including bullet points and output V2, which
        /// this method turns on. Calling it after a With* setter overwrites that setter's value.
        /// </summary>
        public ComparisonAlgoParamsBuilder Defaults()
        {
            _mIncludeMatches = false;
            _mIncludeStyleChanges = false;
            // Detect tables, bullet points and output V2 have no setter, so only Defaults changes
            // them.
            _mDetectTables = false;
            _mDetectBulletPoints = true;
            _mOutputChangesV2Plus = true;
            _mEnableHeaderFooterDetection = false;
            _mUseCvsReadingOrder = false;
            _mEnableMoves = false;
            return this;
        }

        public ComparisonAlgoParamsBuilder WithEnableHeaderFooterDetection(bool value)
        {
            _mEnableHeaderFooterDetection = value;
            return this;
        }

        public ComparisonAlgoParamsBuilder WithUseCvsReadingOrder(bool value)
        {
            _mUseCvsReadingOrder = value;
            return this;
        }

        public ComparisonAlgoParamsBuilder WithMatches(bool value)
        {
            _mIncludeMatches = value;
            return this;
        }

        public ComparisonAlgoParamsBuilder WithStyleChanges(bool value)
        {
            _mIncludeStyleChanges = value;
            return this;
        }

        public ComparisonAlgoParamsBuilder WithMoves(bool value)
        {
            _mEnableMoves = value;
            return this;
        }

        public ComparisonAlgoParams Build()
        {
            // The track changes argument is fixed to false, so params from this builder never
            // request it. The resolver can still turn it on when the configuration says Enabled.
            return new ComparisonAlgoParams(
                _mIncludeMatches,
                _mIncludeStyleChanges,
                _mDetectTables,
                _mDetectBulletPoints,
                _mOutputChangesV2Plus,
                _mEnableHeaderFooterDetection,
                _mUseCvsReadingOrder,
                _mEnableMoves,
                false);
        }
    }
}
