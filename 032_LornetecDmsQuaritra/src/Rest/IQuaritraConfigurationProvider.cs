/*
 * Resolves the configuration that applies to a tenant, chosen by its URL.
 */
using System;
using System.Collections.Concurrent;
using log4net;
using Lornetec.Dms;

namespace Lornetec.Dms.Quaritra.Rest
{
    public interface IQuaritraConfigurationProvider
    {
        QuaritraConfiguration Get(Uri tenantUrl);
    }
}
