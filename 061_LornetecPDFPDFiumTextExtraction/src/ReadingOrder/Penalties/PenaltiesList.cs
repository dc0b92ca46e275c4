/*
 * Holds one shared instance of each of the twelve penalty classes, all created together in the
 * static constructor, so code can refer to a single object per penalty kind. The fields are
 * readonly and cannot be reassigned once that constructor has run. RenderingOrder and
 * BlockConfiguration both use red, so color alone does not tell penalties apart.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public static class PenaltiesList
{
    public static readonly RenderingOrderPenalty RenderingOrder;
    public static readonly BlockConfigurationPenalty BlockConfiguration;
    public static readonly PenalizeGoingUpPenalty PenalizeGoingUp;
    public static readonly DistancePenalty Distance;
    public static readonly HorizontalBarrierPenalty HorizontalBarrier;
    public static readonly VerticalBarrierPenalty VerticalBarrier;
    public static readonly LeavingTablePenalty LeavingTable;
    public static readonly DontGoUpInTablePenalty DontGoUpInTable;
    public static readonly DontGoUpAfterDatePenalty DontGoUpAfterDate;
    public static readonly DontGoBetweenDatesPenalty DontGoBetweenDates;
    public static readonly LeavingRegionPenalty LeavingRegion;
    public static readonly MicrosoftWordRenderingOrderPenalty MicrosoftWordRenderingOrder;

    /// <summary>
    /// An explicit static constructor runs on the first access to any member, creating all twelve
    /// instances at that point.
    /// </summary>
    static PenaltiesList()
    {
        RenderingOrder = new RenderingOrderPenalty();
        BlockConfiguration = new BlockConfigurationPenalty();
        PenalizeGoingUp = new PenalizeGoingUpPenalty();
        Distance = new DistancePenalty();
        HorizontalBarrier = new HorizontalBarrierPenalty();
        VerticalBarrier = new VerticalBarrierPenalty();
        LeavingTable = new LeavingTablePenalty();
        DontGoUpInTable = new DontGoUpInTablePenalty();
        DontGoUpAfterDate = new DontGoUpAfterDatePenalty();
        DontGoBetweenDates = new DontGoBetweenDatesPenalty();
        LeavingRegion = new LeavingRegionPenalty();
        MicrosoftWordRenderingOrder = new MicrosoftWordRenderingOrderPenalty();
    }
}
