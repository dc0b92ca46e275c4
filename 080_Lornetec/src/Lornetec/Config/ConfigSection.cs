using System;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    [Serializable]
    // <summary>
    // Represents <para/>
    // <code>
    // [section]
    // key=value
    // </code>
    // </summary>
    public abstract class ConfigSection
    {
        /// <summary>
        /// Label is the section name that every Get call reads from.
        /// </summary>
        protected abstract string Label { get; }

        protected string Get(ConfigLoader loader, string key)
        {
            return loader.Get(Label, key);
        }

        // Gets a config `key` or a `defaultValue` if it is not set
        protected string Get(ConfigLoader loader, string key, string defaultValue)
        {
            // An empty string is treated like a missing key and yields the default.
            string value = loader.Get(Label, key);
            return value.IsNullOrEmpty() ? defaultValue : value;
        }
    }
}
