/*
 * Wraps a COM object as IConnectionModeChanged so the client can be asked directly whether it is
 * offline, with the call routed through the base class's ExecuteExtensibilityMethod.
 */
namespace Lornetec.Dms.NetDocuments.NdItems
{
    using global::NetDocuments.Client.COM.Interfaces;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1124:DoNotUseRegions",
        Justification = "Regions help making code more readable")]
    // ReSharper disable once InconsistentNaming
    internal class OfflineModeMethodExecutor
        : ExtensibilityExecutorBase
    {
        private readonly IConnectionModeChanged _connectionModeChanged;

        public OfflineModeMethodExecutor(dynamic offlineModeChanged)
        {
            // The explicit cast throws InvalidCastException when the object is built if the COM
            // object does not implement the interface.
            _connectionModeChanged = (IConnectionModeChanged)offlineModeChanged;
        }

        public bool SendIsNdOfficeInOfflinemodeRequest()
        {
            // The call runs inside a lambda so the base helper decides how it is invoked and what
            // bool comes back.
            return ExecuteExtensibilityMethod(
                () => _connectionModeChanged.IsNdOfficeInOfflinemode());
        }
    }
}
