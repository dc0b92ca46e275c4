using System;
using System.Globalization;
using System.Linq;

using Lornetec.Culture;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Quaritra
{
	public sealed partial class QuaritraInputResourceIdentifierResolver
	{
		/// <summary>
		/// The configured tenant a link names, in its normalized form. A link naming a tenant that
		/// is not configured is refused, so a crafted link cannot send a token to another host.
		/// </summary>
		private Uri ResolveTrustedTenantUrl(string tenant)
		{
			return QuaritraTenants.Configured( m_tenantsJson(), tenant, message => Log.Warn( message ) ).FirstOrDefault()
				?? throw new InputFileException( string.Format(
					CultureInfo.CurrentCulture, Messages.Quaritra_TenantNotConfigured_Format, QuaritraTenants.DeriveName( tenant ) ) );
		}
	}
}
