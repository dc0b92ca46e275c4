using System;
using System.Collections.Generic;
using Lornetec.Dms.Imanage.Adapters;

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// Names one REST call for logs and failures: the call, its HTTP method, the document it is
    /// about and the query parts it sends; <see cref="Describe"/> renders the call's path template.
    /// </summary>
    internal sealed class ImanageOperationContext
    {
        private readonly Func<ImanageUriParts, string>? _build;

        public ImanageOperationContext(string name, string method = "GET", Func<ImanageUriParts, string>? build = null, string? limits = null)
        {
            Name = name;
            Method = method;
            _build = build;
            Limits = limits;
        }

        public ImanageOperationContext(string name, ImanageFileDescriptor document)
            : this(name)
        {
            Doc = document;
        }

        public string Name { get; }

        public string Method { get; }

        /// <summary>The query key that carries the call's paging limit, when it pages.</summary>
        public string? Limits { get; }

        public ImanageFileDescriptor? Doc { get; }

        /// <summary>Library of the document the call is about.</summary>
        public string? System => Doc?.Library;

        public string? DocId => Doc?.DocumentId;

        /// <summary>Query parts the call sends, by key.</summary>
        public ImanageUriParts Uri { get; } = new();

        /// <summary>The call's path, for logs; the name alone when no template was given.</summary>
        public string Describe() => _build?.Invoke(Uri) ?? Name;

        public override string ToString() => $"{Method} {Describe()} [{Name}]";
    }

    /// <summary>Query parts by key; a key never set reads as the empty string.</summary>
    internal sealed class ImanageUriParts : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get => TryGetValue(key, out string? value) ? value : "";
            set => base[key] = value;
        }
    }
}
