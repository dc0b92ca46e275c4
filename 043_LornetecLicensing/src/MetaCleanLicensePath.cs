using System;
using System.IO;

namespace Lornetec.Licensing
{
	public static class MetaCleanLicensePath
	{
		/// <summary>
		/// Resolves to license.json in an ZaldeRex folder under local application data.
		/// </summary>
		public static string GetPath()
		{
			return Path.Combine(
				Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaldeRex"),
					"license.json");
		}
	}
}
