/*
 * Holds the state of the comparison currently running: its identifier, resolved parameters, raw
 * text, cancellation token and the labels already reported. Set must be called before the work and
 * Unset after it. A second Set without Unset in between throws, because IsSet depends on
 * ComparisonId being non-null. Before any Set and after Unset, AlgoConfig holds builder defaults
 * that have not gone through the resolver.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.PDF.Common
{
    public class ComparisonContext
    {
        private readonly ComparisonAlgoParamsResolver _comparisonAlgoParamsResolver;
        private readonly IComparisonLabelsLogger _comparisonLabelsLogger;
        private CancellationToken _mCancellationToken;
        /// <summary>
        /// Lets ReportEvent log each label once per comparison; Unset clears it.
        /// </summary>
        private readonly HashSet<string> _mLabelsSet;

        public ComparisonContext(ComparisonAlgoParamsResolver comparisonAlgoParamsResolver, IComparisonLabelsLogger comparisonLabelsLogger)
        {
            this._comparisonAlgoParamsResolver = comparisonAlgoParamsResolver;
            _comparisonLabelsLogger = comparisonLabelsLogger;
            AlgoConfig = new ComparisonAlgoParamsBuilder().Defaults().Build();
            _mLabelsSet = new HashSet<string>();
        }

        public ComparisonAlgoParams AlgoConfig { get; private set; }

        public TxtComparisonContext TxtComparisonContext { get; private set; }

        public void Set(IncomingComparisonContext icc)
        {
            // A TxtComparisonContext is created even when both raw texts are null. Callers should
            // check IsSetLeft/IsSetRight rather than test for null.
            Set(icc.ComparisonId, icc.AlgoConfig, GetUsedTxtContext(icc), icc.CancellationToken);
        }

        private static TxtComparisonContext GetUsedTxtContext(IncomingComparisonContext s)
        {
            return new TxtComparisonContext(s.RawTextLeft, s.RawTextRight);
        }

        public void Set(String comparisonId, ComparisonAlgoParams incomingAlgoConfig, TxtComparisonContext txtComparisonContext, CancellationToken cancellationToken)
        {
            if (IsSet)
            {
                throw new InvalidOperationException("Overwriting CompareContext, even though it was not previously unset");
            }

            this.TxtComparisonContext = txtComparisonContext;
            // A null identifier gets a generated one starting with "aci_", so IsSet is true after
            // every successful Set.
            ComparisonId = comparisonId ?? GenerateUniqueComparisonId();
            AlgoConfig = _comparisonAlgoParamsResolver.GetEffectiveParams(incomingAlgoConfig);
            this._mCancellationToken = cancellationToken;
        }

        public void ReportEvent(string label)
        {
            if (_mLabelsSet.Contains(label))
            {
                return;
            }
            _comparisonLabelsLogger.LogComparisonLabel(ComparisonId, label);
            _mLabelsSet.Add(label);
        }

        /// <summary>
        /// Leaves TxtComparisonContext and the cancellation token in place; the next Set replaces
        /// both.
        /// </summary>
        public void Unset()
        {
            ComparisonId = null;
            AlgoConfig = new ComparisonAlgoParamsBuilder().Defaults().Build();
            _mLabelsSet.Clear();
        }

        /// <summary>
        /// Until Set supplies a token, the field holds the default token, which is never cancelled,
        /// so this call returns without effect.
        /// </summary>
        public void CheckForCancellation()
        {
            _mCancellationToken.ThrowIfCancellationRequested();
        }

        private string ComparisonId { get; set; }

        private bool IsSet => ComparisonId != null;

        private static string GenerateUniqueComparisonId()
        {
            const string prefix = "aci_";
            var randomId = GuidExtensions.Identifier(6);
            return prefix + randomId;
        }
    }
}
