using System;

namespace Lornetec.Utilities.NetStandard.Stats;

/// <summary>Nelder–Mead simplex minimisation in one dimension.</summary>
public static class Simplex
{
    /// <summary>
    /// Finds an argument near which <paramref name="function"/> has a local minimum, starting from
    /// the simplex {<paramref name="a"/>, <paramref name="b"/>}. Stops once the two simplex points
    /// are closer than <paramref name="tolerance"/> or after <paramref name="maxIterations"/>
    /// steps, and returns the better of the two points.
    /// </summary>
    public static double ArgMin(Func<double, double> function, double a, double b, double tolerance, int maxIterations)
    {
        double best = a, worst = b;
        double fBest = function(best), fWorst = function(worst);
        if (fWorst < fBest)
        {
            (best, worst) = (worst, best);
            (fBest, fWorst) = (fWorst, fBest);
        }

        for (int iteration = 0; iteration < maxIterations && Math.Abs(worst - best) >= tolerance; iteration++)
        {
            // In one dimension the centroid of the simplex without its worst point is the best
            // point itself.
            double reflected = best + (best - worst);
            double fReflected = function(reflected);

            if (fReflected < fBest)
            {
                double expanded = best + 2.0 * (best - worst);
                double fExpanded = function(expanded);
                if (fExpanded < fReflected)
                {
                    worst = best; fWorst = fBest;
                    best = expanded; fBest = fExpanded;
                }
                else
                {
                    worst = best; fWorst = fBest;
                    best = reflected; fBest = fReflected;
                }

                continue;
            }

            // The reflection did not help: contract towards the best point, from outside when the
            // reflected point beats the worst one, otherwise from inside.
            double contracted = fReflected < fWorst
                ? best + 0.5 * (reflected - best)
                : best + 0.5 * (worst - best);
            double fContracted = function(contracted);

            if (fContracted < fBest)
            {
                worst = best; fWorst = fBest;
                best = contracted; fBest = fContracted;
            }
            else
            {
                worst = contracted; fWorst = fContracted;
            }
        }

        return best;
    }
}
