namespace RegionMapping
{
  internal static class LayoutRegionExtensions
  {
    /// <summary>
    /// Copies the region, so bounds set on the copy leave the original untouched. (A record may not
    /// declare a member named Clone itself.)
    /// </summary>
    public static RevisionLineExtractor.LayoutRegion Clone(this RevisionLineExtractor.LayoutRegion region)
    {
      return region with { };
    }
  }
}
