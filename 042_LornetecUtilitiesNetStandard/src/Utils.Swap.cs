namespace Lornetec.Utilities.NetStandard
{
    public static partial class Utils
    {
        /// <summary>Exchanges the two variables' values.</summary>
        public static void Swap<T>(ref T first, ref T second)
        {
            (first, second) = (second, first);
        }
    }
}
