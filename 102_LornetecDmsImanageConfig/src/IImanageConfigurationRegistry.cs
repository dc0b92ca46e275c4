namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Abstraction over the raw iManage registry header strings.
    /// </summary>
    public interface IImanageConfigurationRegistry
    {
        /// <summary>
        /// All values are raw header strings; parsing the CSV and JSON into URIs is left to
        /// consumers.
        /// </summary>
        string EndpointsCsvPolicy     { get; }
        bool   EndpointsCsvPolicyIsReadOnly { get; }
        string SelectedEndpointUrl    { get; set; }
        string EndpointsJson          { get; set; }
        string LegacyOnPremUrl        { get; }
        bool   LegacyOnPremUrlIsReadOnly { get; }
    }
}
