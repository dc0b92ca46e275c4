/*
 * Builds the default telemetry properties from an ISystemInfoProvider's two-column key/value
 * table, plus an organization identifier when one is configured.
 */
using System;
using System.Collections.Generic;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.AppInsightsAccess
{
    public class AppInsightsSystemInfoProvider
    {
        private readonly ISystemInfoProvider _systemInfoProvider;

        public AppInsightsSystemInfoProvider(ISystemInfoProvider systemInfoProvider)
        {
            _systemInfoProvider = systemInfoProvider;
        }

        /// <summary>
        /// Fills the given dictionary, or a new one when null, and returns it. A key that is
        /// already present, or repeated in the table, makes Add throw.
        /// </summary>
        public IDictionary<string, string> AppendDefaultProperties(IDictionary<string, string> properties = null)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            string[,] systemInformationPropertyList = _systemInfoProvider.GetSystemInformationPropertyList();
            // The row count is the upper bound of dimension 0 plus one, so a 3x2 table gives 3
            // rows; column 0 is the key and column 1 the value.
            int num = systemInformationPropertyList.GetUpperBound(0) + 1;
            for (int i = 0; i < num; i++)
            {
                string key = systemInformationPropertyList[i, 0];
                properties.Add(key, systemInformationPropertyList[i, 1]);
            }

            // Failures reading the organization setting are swallowed so the system properties are
            // still returned.
            try
            {
                string organization = FeatureConfigurationRegistry.OrganizationIdentifier.Value;
                if (!organization.IsNullOrEmpty())
                {
                    properties.Add("OrganizationIdentifier", organization);
                }
            }
            catch (Exception)
            {
            }

            return properties;
        }
    }
}
