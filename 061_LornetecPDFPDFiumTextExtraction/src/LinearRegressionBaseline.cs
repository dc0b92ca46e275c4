/*
 * Immutable holder that pairs an integer index and a double score with a result object. All three
 * are set once by the constructor and exposed only through read-only getter properties.
 */
namespace Lornetec.PDF.PDFiumTextExtraction
{
    internal sealed class LinearRegressionBaseline
    {
        public LinearRegressionBaseline(int index, double score, LLaPsYeGv2ymqsp7NHiA.qE2cGxeGJBCXf2iWUuHL result)
        {
            this.index = index;
            this.score = score;
            this.result = result;
        }

        public int Index => index;
        public double Score => score;
        public LLaPsYeGv2ymqsp7NHiA.qE2cGxeGJBCXf2iWUuHL Result => result;
        private readonly int index;
        private readonly double score;
        private readonly LLaPsYeGv2ymqsp7NHiA.qE2cGxeGJBCXf2iWUuHL result;
    }
}
