namespace Lornetec.AppInsights {
    public class AppInsightsConfig : Lornetec.Config.ConfigSection {
        private string _instrumentationKey; private string _productName; private string _componentName; private string _env; private string _threshold;
        /// <summary>
        /// Threshold defaults to "Off" when the section omits it; the other settings stay null if
        /// absent and are sent as empty strings.
        /// </summary>
        public AppInsightsConfig(Lornetec.Config.ConfigLoader cl) { instrumentationKey = base.Get(cl,"instrumentationKey"); productName = base.Get(cl,"productName"); componentName = base.Get(cl,"componentName"); env = base.Get(cl,"env"); threshold = base.Get(cl,"threshold","Off"); }
        public AppInsightsConfig() { }
        protected override string Label { get { return "appinsights"; } }
        public string instrumentationKey { get { return _instrumentationKey; } set { _instrumentationKey=value; } }
        public string productName { get { return _productName; } set { _productName=value; } }
        public string componentName { get { return _componentName; } set { _componentName=value; } }
        public string env { get { return _env; } set { _env=value; } }
        public string threshold { get { return _threshold; } set { _threshold=value; } }
    }
    public class AppInsightsModule : Lornetec.Ioc.BaseIocModule {
        /// <summary>
        /// The processor is registered as a singleton under the name "appinsights", so one client
        /// and one flush counter are shared by all callers.
        /// </summary>
        public override void Register(Lornetec.Ioc.IocContainer container) { Lornetec.Ioc.IocContainerExtensions.RegisterSingleton<AppInsightsConfig>(container); Lornetec.Ioc.IocContainerExtensions.RegisterSingleton<Lornetec.Monitoring.IMonitoringProcessor,AppInsightsMonitoringProcessor>(container,"appinsights"); }
        public AppInsightsModule() { }
    }
    public class AppInsightsMonitoringProcessor : Lornetec.Utilities.NetStandard.Disposable.LockableDisposableBase, Lornetec.Monitoring.IMonitoringProcessor {
        private static readonly log4net.ILog Log;
        private readonly AppInsightsConfig _config; private readonly Microsoft.ApplicationInsights.TelemetryClient _telemetryClient; private readonly Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration _telemetryConfiguration; private int _trackCount;
        /// <summary>
        /// Only the key length is logged, keeping the key itself out of the log. A null key logs an
        /// empty length.
        /// </summary>
        public AppInsightsMonitoringProcessor(AppInsightsConfig appInsightsConfig) { _config=appInsightsConfig; _telemetryConfiguration=Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.CreateDefault(); _telemetryConfiguration.InstrumentationKey=_config.instrumentationKey; Log.Info("Starting [AppInsightsMonitoringProcessor] with instrumentation key of "+(string.Format (@"length [{0}]",_config.instrumentationKey?.Length))); _telemetryClient=new Microsoft.ApplicationInsights.TelemetryClient(_telemetryConfiguration); }
        /// <summary>
        /// Messages below the configured threshold are dropped before any work or counting; only
        /// messages pass through the threshold check, while exceptions and requests are always
        /// sent. Missing track data becomes empty property and metric dictionaries.
        /// </summary>
        public void CaptureMessage(string message, Lornetec.Monitoring.MonitoringMsgLevel level = Lornetec.Monitoring.MonitoringMsgLevel.Info, Lornetec.Monitoring.TrackData trackData = null, Lornetec.Monitoring.TrackMetadata metadata = null) { if(Lornetec.Monitoring.ThresholdUtils.ShouldIgnore(_config.threshold,level)) return; System.Collections.Generic.IDictionary<string, double> metrics=trackData?.Metrics??(new System.Collections.Generic.Dictionary<string, double>()); System.Collections.Generic.Dictionary<string, string> properties=BuildProperties(level,trackData?.Properties??(new System.Collections.Generic.Dictionary<string, string>()), trackData?.Extra); lock(_telemetryClient) { ApplyMetadata(metadata); _telemetryClient.TrackEvent(message, properties, metrics); } CountAndFlushPeriodically(); }
        /// <summary>
        /// Metadata is applied before the exception telemetry is built and sent, so the record
        /// carries the caller's session, user and operation. Exceptions are always tagged at Error
        /// level.
        /// </summary>
        public void CaptureException(System.Exception exception, Lornetec.Monitoring.TrackData trackData = null, Lornetec.Monitoring.TrackMetadata metadata = null) { lock(_telemetryClient) { ApplyMetadata(metadata); Microsoft.ApplicationInsights.DataContracts.ExceptionTelemetry telemetry=(new Microsoft.ApplicationInsights.DataContracts.ExceptionTelemetry(exception)); System.Collections.Generic.IDictionary<string, double> metrics=trackData?.Metrics??(new System.Collections.Generic.Dictionary<string, double>()); System.Collections.Generic.Dictionary<string, string> properties=BuildProperties(Lornetec.Monitoring.MonitoringMsgLevel.Error, trackData?.Properties??(new System.Collections.Generic.Dictionary<string, string>()), trackData?.Extra); Lornetec.Utilities.NetStandard.Extensions.DictionaryExtensions.With<string,string>(telemetry.Properties,properties); Lornetec.Utilities.NetStandard.Extensions.DictionaryExtensions.With<string,double>(telemetry.Metrics,metrics); telemetry.ProblemId=GetProblemId(exception); _telemetryClient.TrackException(telemetry); } CountAndFlushPeriodically(); }
        /// <summary>
        /// The message is part of the id, so errors whose messages carry variable data split into
        /// separate problems. A null type name becomes empty rather than breaking the
        /// concatenation.
        /// </summary>
        private static string GetProblemId(System.Exception exception) { string stackTraceHash=GetStackTraceHash(exception); return (exception.GetType()?.Name??string.Empty)+"|"+exception.Message+"|"+stackTraceHash; }
        /// <summary>
        /// Problem ids group errors by type, message and a hash of the first 15 frames, keeping
        /// only frames whose declaring type name contains "Lornetec", so the hash follows this
        /// product's call path and ignores framework frames. string.GetHashCode is not guaranteed
        /// stable across processes or runtimes, so the same error can get a different id after a
        /// restart. Any exception raised here, including a frame with no declaring type, yields
        /// "-1" rather than failing the capture.
        /// </summary>
        private static string GetStackTraceHash(System.Exception exception) { try { if(exception.StackTrace==null) return string.Empty; System.Diagnostics.StackTrace stackTrace=(new System.Diagnostics.StackTrace(exception)); int frameCount=stackTrace.FrameCount<15?stackTrace.FrameCount:15; System.Text.StringBuilder builder=(new System.Text.StringBuilder()); string effectiveStackTrace; for(int i=0;i<frameCount;i++) { System.Reflection.MethodBase method=stackTrace.GetFrame(i).GetMethod(); string typeName=method.DeclaringType.FullName; if(typeName.Contains ("Lornetec")) builder.Append(typeName+"."+method.Name+"|"); } effectiveStackTrace=builder.ToString(); Log.Debug("ProblemId will use this effective stacktrace: ["+effectiveStackTrace+"]"); return Lornetec.Utilities.NetStandard.Extensions.SerializationExtensions.IntToStr(effectiveStackTrace.GetHashCode()); } catch(System.Exception ex) { Log.Warn("Failed to resolve stack trace hashcode, -1 will be used",ex); return "-1"; } }
        /// <summary>
        /// The level tag follows IsSuccess: failed requests are tagged Error, successful ones
        /// Information. Extras are not copied onto requests.
        /// </summary>
        public void CaptureRequest(Lornetec.Monitoring.RequestData requestData, Lornetec.Monitoring.TrackData trackData = null, Lornetec.Monitoring.TrackMetadata metadata = null) { lock(_telemetryClient) { ApplyMetadata(metadata); Microsoft.ApplicationInsights.DataContracts.RequestTelemetry telemetry=(new Microsoft.ApplicationInsights.DataContracts.RequestTelemetry(requestData.Name,requestData.StartTime,requestData.Duration,requestData.Code,requestData.IsSuccess)); Lornetec.Monitoring.MonitoringMsgLevel level=requestData.IsSuccess?Lornetec.Monitoring.MonitoringMsgLevel.Info:Lornetec.Monitoring.MonitoringMsgLevel.Error; System.Collections.Generic.IDictionary<string, string> properties=trackData?.Properties??(new System.Collections.Generic.Dictionary<string, string>()); System.Collections.Generic.IDictionary<string, double> metrics=trackData?.Metrics??(new System.Collections.Generic.Dictionary<string, double>()); Lornetec.Utilities.NetStandard.Extensions.DictionaryExtensions.With<string,string>(telemetry.Properties,BuildProperties(level,properties,null)); Lornetec.Utilities.NetStandard.Extensions.DictionaryExtensions.With<string,double>(telemetry.Metrics,metrics); _telemetryClient.TrackRequest(telemetry); } CountAndFlushPeriodically(); }
        /// <summary>
        /// Order matters: caller properties are copied first, then the fixed tags overwrite any
        /// same-named caller keys, and finally extras overwrite everything, including the fixed
        /// tags. A null extra value becomes an empty string. The caller's dictionary is copied,
        /// never changed.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> BuildProperties(Lornetec.Monitoring.MonitoringMsgLevel level, System.Collections.Generic.IDictionary<string, string> properties, System.Collections.Generic.IDictionary<string, object> extras = null) { System.Collections.Generic.Dictionary<string, string> result=System.Linq.Enumerable.ToDictionary<System.Collections.Generic.KeyValuePair<string,string>,string,string>(properties,kvp => kvp.Key,kvp => kvp.Value); result["Level"]=level.ToString(); result["ProductName"]=_config.productName??string.Empty; result["ComponentName"]=_config.componentName??string.Empty; result["Environment"]=_config.env??string.Empty; result["Version"]=Lornetec.Monitoring.TrivialVersionProvider.Version; if(extras!=null) { foreach(System.Collections.Generic.KeyValuePair<string, object> extra in extras) { result[extra.Key]=extra.Value?.ToString()??string.Empty; } } return result; }
        /// <summary>
        /// Metadata is written onto the shared client context, so it stays in effect for every
        /// later record until other metadata replaces it; passing null keeps the previous values.
        /// The session id also serves as the operation parent id.
        /// </summary>
        private void ApplyMetadata(Lornetec.Monitoring.TrackMetadata metadata) { if(metadata==null) return; _telemetryClient.Context.Session.Id=metadata.SessionId; _telemetryClient.Context.User.Id=metadata.UserId; _telemetryClient.Context.Operation.ParentId=metadata.SessionId; _telemetryClient.Context.Operation.Id=metadata.OperationId; }
        /// <summary>
        /// Every 24th tracked record resets the counter and starts a background flush; records
        /// between flushes wait in the client's buffer. The counter is not synchronized, so
        /// concurrent calls can skip or repeat a flush point.
        /// </summary>
        private void CountAndFlushPeriodically() { _trackCount++; if(_trackCount==24) { _trackCount=0; System.Threading.Tasks.Task.Run(new System.Action(FlushClient)); } }
        /// <summary>
        /// Only the telemetry configuration is disposed; buffered records are not flushed first.
        /// </summary>
        protected override void PerformDispose(bool disposing) { _telemetryConfiguration.Dispose(); }
        static AppInsightsMonitoringProcessor() { Log=log4net.LogManager.GetLogger(typeof(AppInsightsMonitoringProcessor)); }
        private void FlushClient() { _telemetryClient.Flush(); }
    }
    public class TelemetryBenchmark : Lornetec.Utilities.NetStandard.Disposable.LockableDisposableBase {
        private readonly bool _isActive; private readonly System.Action<System.TimeSpan> _onCompleted; private readonly System.Diagnostics.Stopwatch _stopwatch;
        /// <summary>
        /// Activity is read once at construction, so toggling IsActive later does not affect an
        /// instance already started. When inactive, no stopwatch is created and dispose does
        /// nothing.
        /// </summary>
        public TelemetryBenchmark(System.Action<System.TimeSpan> action) { _isActive=TelemetryClientProvider.IsActive; if(!_isActive) return; _onCompleted=action; _stopwatch=(System.Diagnostics.Stopwatch.StartNew()); }
        /// <summary>
        /// The callback receives elapsed time from construction to dispose, so wrap the timed work
        /// in a using block.
        /// </summary>
        protected override void PerformDispose(bool disposing) { if(!_isActive) return; _stopwatch.Stop(); _onCompleted.Invoke(_stopwatch.Elapsed); }
    }
    public class TelemetryContextParam {
        private readonly string _accountId; private readonly string _userId; private readonly string _componentVersion; private readonly string _deviceOperatingSystem; private readonly string _sessionId; private readonly string _roleInstance; private readonly string _roleName;
        public TelemetryContextParam(string accountId, string userId, string componentVersion, string deviceOperatingSystem, string sessionId, string roleInstance, string roleName) { _accountId=accountId; _userId=userId; _componentVersion=componentVersion; _deviceOperatingSystem=deviceOperatingSystem; _sessionId=sessionId; _roleInstance=roleInstance; _roleName=roleName; }
        public string AccountId { get { return _accountId; } }
        public string UserId { get { return _userId; } }
        public string ComponentVersion { get { return _componentVersion; } }
        public string DeviceOperatingSystem { get { return _deviceOperatingSystem; } }
        public string SessionId { get { return _sessionId; } }
        public string RoleInstance { get { return _roleInstance; } }
        public string RoleName { get { return _roleName; } }
    }
    public static class TelemetryClientProvider {
        private static readonly System.Func<Microsoft.ApplicationInsights.TelemetryClient> DefaultFactory; private static string _installId; private static System.Func<Microsoft.ApplicationInsights.TelemetryClient> _factory; private static bool _isActive;
        public static string InstrumentationKey { get { return "YOUR-INSTRUMENTATION-KEY"; } }
        /// <summary>
        /// Each read calls the factory and builds a new client, so context set on one returned
        /// client does not carry over to the next read.
        /// </summary>
        public static Microsoft.ApplicationInsights.TelemetryClient Current { get { return _factory.Invoke(); } }
        public static bool IsActive { get { return _isActive; } set { _isActive=value; } }
        public static void UseTestingInstance() { _factory=() => WithRoleInstance((new Microsoft.ApplicationInsights.TelemetryClient(Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active) { InstrumentationKey="YOUR-TESTING-INSTRUMENTATION-KEY", Context = { Device = { OperatingSystem=System.Environment.OSVersion.ToString() } } }),_installId); }
        /// <summary>
        /// The parameter object is captured by the factory, and every later client is built from
        /// its values until another replace or revert.
        /// </summary>
        public static void ReplaceCurrentContext(TelemetryContextParam param) { _factory=() => WithRoleInstance((new Microsoft.ApplicationInsights.TelemetryClient(Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active) { Context = { User = { AccountId=param.AccountId, Id=param.UserId }, Component = { Version=param.ComponentVersion }, Device = { OperatingSystem=param.DeviceOperatingSystem }, Session = { Id=param.SessionId }, Cloud = { RoleName=param.RoleName } }, InstrumentationKey="YOUR-INSTRUMENTATION-KEY" }),param.RoleInstance); }
        /// <summary>
        /// Empty ids are stored as null so role instance falls back to "anonymous".
        /// </summary>
        public static void UseInstallId(string installId) { _installId=(string.IsNullOrEmpty(installId)?null:installId); }
        /// <summary>
        /// Role instance and node name get the same value, with null or empty ids mapped to
        /// "anonymous".
        /// </summary>
        private static Microsoft.ApplicationInsights.TelemetryClient WithRoleInstance(Microsoft.ApplicationInsights.TelemetryClient client, string id) { string roleInstance=(string.IsNullOrEmpty(id)?"anonymous":id); client.Context.Cloud.RoleInstance=roleInstance; Microsoft.ApplicationInsights.Extensibility.Implementation.TelemetryContextExtensions.GetInternalContext(client.Context).NodeName=roleInstance; return client; }
        public static void RevertToDefaultLogic() { _factory=DefaultFactory; }
        /// <summary>
        /// Flushes on a background task and returns at once; the client flushed is a newly built
        /// one from Current.
        /// </summary>
        public static void Flush() { System.Threading.Tasks.Task.Run(() => Current.Flush()); }
        /// <summary>
        /// The default factory reads _installId at each call, so UseInstallId takes effect even
        /// after startup. Telemetry starts active.
        /// </summary>
        static TelemetryClientProvider() { DefaultFactory=() => WithRoleInstance((new Microsoft.ApplicationInsights.TelemetryClient(Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active) {InstrumentationKey="YOUR-INSTRUMENTATION-KEY"}),_installId); _factory=DefaultFactory; _isActive=true; }
    }
}


#if !NET5_0_OR_GREATER // polyfill: net10.0 has these attribute types, so they stay out of its build
namespace System.Diagnostics.CodeAnalysis {
    [AttributeUsage(AttributeTargets.Constructor)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute { public SetsRequiredMembersAttribute() { } }
}
namespace System.Runtime.CompilerServices {
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, Inherited = false)]
    internal sealed class RequiredMemberAttribute : Attribute { public RequiredMemberAttribute() { } }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute { public CompilerFeatureRequiredAttribute(string featureName) { } }
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute { private readonly string _parameterName; public CallerArgumentExpressionAttribute(string parameterName) { _parameterName=parameterName; } public string ParameterName { get { return _parameterName; } } }
}
#endif
