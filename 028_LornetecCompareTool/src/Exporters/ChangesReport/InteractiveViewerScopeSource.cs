using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.ComparisonData.Reporting;
using ElraVan.WebHost;
using Lornetec.WebFrame;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Asks a live viewer window for the operation-id scope it resolved from its current view,
    /// and locates the comparison data file that the viewer loaded.
    /// </summary>
    public sealed class InteractiveViewerScopeSource
    {
        /// <summary>
        /// Shape of the JSON the viewer client returns for the "operation-id-scope" request; any
        /// list or map may arrive null and callers substitute empty values.
        /// </summary>
        public sealed class OperationIdScope
        {
            public List<string> Visible { get; set; }
            public List<string> Selected { get; set; }
            public string ViewType { get; set; }
            public Dictionary<string, string> OperationStatusMap { get; set; }
            public Dictionary<string, string> OperationNotesMap { get; set; }
            public List<OperationTag> OperationStatusTags { get; set; }
        }

        private readonly ComparisonWindowContext _windowContext;
        private readonly BundleSchemeHandlerFactory _schemeHandlerFactory;

        /// <summary>
        /// Keys are the EnumMember wire value when present, else the field name, matched
        /// case-insensitively, so "base" and "Base" resolve alike. Two fields sharing a key would
        /// make ToDictionary throw on first use of the type.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, EViewType> ViewTypesByName =
            typeof(EViewType)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(f => f.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? f.Name,
                              f => (EViewType)f.GetValue(null),
                              StringComparer.OrdinalIgnoreCase);

        public InteractiveViewerScopeSource(
            ComparisonWindowContext windowContext,
            BundleSchemeHandlerFactory schemeHandlerFactory)
        {
            _windowContext = windowContext;
            _schemeHandlerFactory = schemeHandlerFactory;
        }

        /// <summary>
        /// Both the transport and an existing data file are required, so a viewer whose data file
        /// was deleted reports unavailable.
        /// </summary>
        public bool IsAvailable => _windowContext.TransportHandler != null && GetLoadedIdealDataPath() != null;

        /// <summary>
        /// The purpose text only feeds the exception message.
        /// </summary>
        private ElraVan.WebHost.ComparisonViewer.Transport.ComparisonViewerTransportHandler TransportHandler(string purpose)
            => _windowContext.TransportHandler
               ?? throw new InvalidOperationException($"Viewer transport is not available for {purpose}");

        /// <summary>
        /// The on-disk IDEAL comparison data that the loaded viewer client uses.
        /// </summary>
        public string RequireIdealDataPath(string purpose)
            => GetLoadedIdealDataPath()
               ?? throw new InvalidOperationException($"Interactive ideal changes data is not available for {purpose}");

        /// <summary>
        /// Returns null rather than throwing on a missing link, an unregistered link or a file no
        /// longer on disk, so IsAvailable can probe without exceptions.
        /// </summary>
        private string GetLoadedIdealDataPath()
        {
            var linkData = _windowContext.ViewerConfig?.LinkData;
            if (string.IsNullOrEmpty(linkData)) return null;

            var path = _schemeHandlerFactory.TryGetRegisteredFilePath(linkData);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;

            return path;
        }

        /// <summary>
        /// Fetches the visible and selected operation ids, the view type and the review state
        /// from the viewer client in a single request.
        /// </summary>
        public async Task<OperationIdScope> FetchOperationIdScopeAsync(string purpose)
        {
            // The transport returns an untyped task; the cast fails if the handler answers this
            // request with anything other than a list of objects.
            var raw = await ((Task<List<object>>)TransportHandler(purpose)
                .SubmitRequestAndWaitAsync("operation-id-scope")).ConfigureAwait(false);
            // Only the first element is read; an empty list or a null first element is treated as
            // no scope.
            var json = raw.Count > 0 ? raw[0]?.ToString() : null;
            if (string.IsNullOrEmpty(json))
                throw new InvalidOperationException(
                    $"Viewer returned no operation-id scope for {purpose}");

            // A JSON "null" payload deserializes to null and is rejected here; malformed JSON
            // throws from Json.NET itself.
            return JsonConvert.DeserializeObject<OperationIdScope>(json)
                   ?? throw new InvalidOperationException("Viewer returned an unparseable operation-id scope");
        }

        /// <summary>
        /// A null Visible list yields an empty set, which filters out every operation rather than
        /// including all.
        /// </summary>
        public static ISet<string> ToVisibleIdSet(OperationIdScope scope)
            => new HashSet<string>(scope.Visible ?? new List<string>());

        /// <summary>
        /// Maps the resolved view onto the report view types. Only inline and side-by-side changes
        /// exist in the generator; any other view is rejected rather than silently reporting the
        /// wrong view.
        /// </summary>
        public static ReportViewType ResolveViewType(OperationIdScope scope)
            => !string.IsNullOrEmpty(scope.ViewType) ? ResolveViewType(ResolveEnum(scope.ViewType)) : default;

        /// <summary>
        /// For an already parsed view type rather than the viewer's wire string.
        /// </summary>
        public static ReportViewType ResolveViewType(EViewType viewType) => viewType switch
        {
            EViewType.Inline or EViewType.SingleDocument or EViewType.WorkbookInline
                or EViewType.SlidesInline => ReportViewType.Inline,
            EViewType.SideBySide or EViewType.ThreePane => ReportViewType.SideBySide,
            // Any other view has no changes-report context.
            _ => throw new InvalidOperationException(
                $"Viewer view type {viewType} has no changes-report context"),
        };

        /// <summary>
        /// An unknown wire string fails with the same message as a known view that has no report
        /// context.
        /// </summary>
        private static EViewType ResolveEnum(string viewType)
        {
            if (!ViewTypesByName.TryGetValue(viewType, out var resolved))
                throw new InvalidOperationException(
                    $"Viewer view type '{viewType}' has no changes-report context");
            return resolved;
        }
    }
}
