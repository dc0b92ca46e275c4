using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Stats;

/// <summary>Gaussian kernel density estimates.</summary>
public static class KernelDensity
{
    /// <summary>
    /// Returns a function proportional to the Gaussian kernel density of <paramref name="samples"/>
    /// (the normalising factor is left out, so only the shape is meaningful: where the peaks and
    /// troughs lie). The bandwidth follows Silverman's rule of thumb. Samples further than five
    /// bandwidths from the evaluated point are skipped, which is what makes the value approximate.
    /// </summary>
    public static Func<double, double> GetApproxProportionalDensity(ICollection<double> samples)
    {
        var sorted = samples.OrderBy(x => x).ToArray();
        if (sorted.Length == 0)
            return _ => 0.0;

        double bandwidth = SilvermanBandwidth(sorted);
        double cutoff = 5.0 * bandwidth;

        return x =>
        {
            // Only samples within the cutoff contribute noticeably; the sorted array lets the
            // sum start at the first of them.
            int start = LowerBound(sorted, x - cutoff);
            double sum = 0.0;
            for (int i = start; i < sorted.Length && sorted[i] <= x + cutoff; i++)
            {
                double u = (x - sorted[i]) / bandwidth;
                sum += Math.Exp(-0.5 * u * u);
            }

            return sum;
        };
    }

    private static double SilvermanBandwidth(double[] sorted)
    {
        int n = sorted.Length;
        double mean = sorted.Average();
        double variance = n > 1 ? sorted.Sum(x => (x - mean) * (x - mean)) / (n - 1) : 0.0;
        double sd = Math.Sqrt(variance);
        double iqr = Quantile(sorted, 0.75) - Quantile(sorted, 0.25);
        double spread = iqr > 0 ? Math.Min(sd, iqr / 1.34) : sd;

        double bandwidth = 0.9 * spread * Math.Pow(n, -0.2);
        // Identical samples have no spread; a tiny positive width keeps the density defined.
        return bandwidth > 0 ? bandwidth : 1e-6;
    }

    private static double Quantile(double[] sorted, double p)
    {
        double position = p * (sorted.Length - 1);
        int lower = (int)Math.Floor(position);
        int upper = (int)Math.Ceiling(position);
        return sorted[lower] + (sorted[upper] - sorted[lower]) * (position - lower);
    }

    private static int LowerBound(double[] sorted, double value)
    {
        int lo = 0, hi = sorted.Length;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (sorted[mid] < value)
                lo = mid + 1;
            else
                hi = mid;
        }

        return lo;
    }
}
