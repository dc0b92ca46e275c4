/*
 * Resolves keys of the form "Manager.Key" to localized strings through an indexer. The key is
 * split on its single dot; the first part selects one of the ResourceManagers built once from a
 * fixed list of resource types, and the second is looked up for the culture held by
 * CultureManager. A malformed key, unknown manager or missing entry throws InvalidKeyException
 * rather than returning a fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;

using Lornetec.Utilities.NetStandard.Extensions;

using log4net;

using QualifiedKey = System.ValueTuple<string, string>;

namespace Lornetec.Culture.il8n;

public class StringLocalizer : INotifyPropertyChanged
{
    #region Private Members

    private static readonly ILog Log = LogManager.GetLogger(typeof(StringLocalizer));
    
    #endregion Private Members

    #region INotifyPropertyChanged Impl

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion


    private static readonly List<Type> TypesWithResourceManagers =
    [
        typeof(CompareSelector),
        typeof(ComparisonProgress),
        typeof(Export),
        typeof(Messages),
        typeof(Settings),
        typeof(Shared)
    ];

    /// <summary>
    /// Keyed by the short type name, so two listed types sharing a Name would make ToDictionary
    /// throw during type initialization.
    /// </summary>
    private static readonly Dictionary<string, ResourceManager> ResourceManagers = TypesWithResourceManagers.ToDictionary(
        x => x.Name,
        x => new ResourceManager(x.FullName.AssertNotNull(), x.Assembly));

    public String this[string qualifiedKey] => ResolveKeyString(qualifiedKey);


    private static string ResolveKeyString(string qualifiedKey)
    {
        var (rmName, key) = ParseQualifiedKey(qualifiedKey);

        if (!ResourceManagers.TryGetValue(rmName, out ResourceManager? rm))
        {
            throw new InvalidKeyException($"No such {nameof(ResourceManager)}: {rmName} ({qualifiedKey})");
        }

        // GetString gives null when neither this culture nor its fallbacks hold the key.
        var value = rm.GetString(key, CultureManager.CurrentCultureInfo);

        if (value is null)
        {
            throw new InvalidKeyException($"No key named {key} in {rmName}");
        }

        return value;
    }
    
    private static QualifiedKey ParseQualifiedKey(string qualifiedKey)
    {
        // For example, "Messages.Title" splits into two parts, while "Title" or "A.B.C" gives one
        // or three and throws.
        var items = qualifiedKey.Split('.');
        if (items.Length != 2)
        {
            throw new InvalidKeyException($"Invalid key: {qualifiedKey}");
        }

        return new QualifiedKey(items[0], items[1]);
    }
}
