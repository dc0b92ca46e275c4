/*
 * Reads the comparisonAlgo configuration section into server-side settings for each comparison
 * flag, plus a moves threshold. Each flag becomes a three-way Enabled value that
 * ComparisonAlgoParamsResolver later combines with the flags a caller sends. A key missing from
 * the configuration falls back to the default passed in the constructor.
 */
using Lornetec.Config;
using JetBrains.Annotations;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Common
{
    [PublicAPI]
    public class ComparisonAlgoConfig : ConfigSection
    {
        public ComparisonAlgoConfig(ConfigLoader cl)
        {
            detectTables = HandleThreeWay(cl, nameof(detectTables), Enabled.Default);
            includeMatches = HandleThreeWay(cl, nameof(includeMatches), Enabled.Default);
            includeStyleChanges = HandleThreeWay(cl, nameof(includeStyleChanges), Enabled.Default);
            // Output V2 defaults to Enabled, so the resolver forces it on unless configuration
            // says otherwise.
            outputChangesV2Plus = HandleThreeWay(cl, nameof(outputChangesV2Plus), Enabled.Enabled);
            enableHeaderFooterDetection = HandleThreeWay(cl, nameof(enableHeaderFooterDetection), Enabled.Inactive);
            useCvsReadingOrder = HandleThreeWay(cl, nameof(useCvsReadingOrder), Enabled.Inactive);
            enableMoves = HandleThreeWay(cl, nameof(enableMoves), Enabled.Inactive);
            enableTrackChanges = HandleThreeWay(cl, nameof(enableTrackChanges), Enabled.Inactive);
            // An absent key yields the string "20", so movesThreshold becomes 20.
            movesThreshold = cl.Get(Label, "movesThreshold", "20").ToInt();
        }

        /// <summary>
        /// Leaves every property at its type default, so movesThreshold is 0 here.
        /// </summary>
        public ComparisonAlgoConfig() { }

        public Enabled detectTables { get; set; }

        public Enabled includeMatches { get; set; }

        public Enabled includeStyleChanges { get; set; }

        public Enabled outputChangesV2Plus { get; set; }

        public Enabled enableHeaderFooterDetection { get; set; }

        public Enabled useCvsReadingOrder { get; set; }

        public Enabled enableMoves { get; set; }

        public Enabled enableTrackChanges { get; set; }

        public int movesThreshold { get; set; }

        protected override string Label => "comparisonAlgo";

        /// <summary>
        /// A null lookup means the key is absent, so y is returned. A present value is title-cased
        /// before parsing, so any casing reaches EnabledParser in one form.
        /// </summary>
        private Enabled HandleThreeWay(ConfigLoader s, string x, Enabled y)
        {
            var v = s.Get(this.Label, x);
            return v != null ? EnabledParser.Parse(v.ToTitleCase()) : y;
        }
    }
}
