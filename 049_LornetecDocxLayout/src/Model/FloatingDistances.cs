namespace Lornetec.Docx.Layout.Model
{
    /// <summary>Distance from surrounding text, or effect extent around the object.</summary>
    public readonly record struct FloatingDistances(double Left, double Top, double Right, double Bottom)
    {
        /// <summary>
        /// Equal to default(FloatingDistances), since all four sides are 0.
        /// </summary>
        public static FloatingDistances Zero { get; } = new(0, 0, 0, 0);
    }
}
