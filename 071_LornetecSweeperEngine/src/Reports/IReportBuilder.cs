namespace Lornetec.Sweeper.Engine.Reports;

/// <summary>Collects issues per resource and builds the finished report.</summary>
internal interface IReportBuilder<T>
{
    /// <summary>
    /// Issues are kept per resource path, in the order they are added.
    /// </summary>
    void Add(ResourcePath path, Issue issue);

    T BuildReport();
}
