/*
 * Stores one Activation as UTF-8 JSON at the path from the injected provider, and reads or deletes
 * it there. The path is requested again on every call, so all three operations follow whatever the
 * provider currently returns. Reading and deleting log and swallow any exception. Writing lets
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Licensing
{
	public class LicenseFileManager : ILicenseFileManager
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseFileManager));

		private readonly IPersistentLicensePathProvider persistentLicensePathProvider;

		public LicenseFileManager(IPersistentLicensePathProvider persistentLicensePathProvider)
		{
			this.persistentLicensePathProvider = persistentLicensePathProvider;
		}

		public void CreatePersistentInstance(Activation activation)
		{
			string data = JsonConvert.SerializeObject(activation);
			string path = persistentLicensePathProvider.GetPath();

			// Any previous file is deleted first, so only the newest activation remains.
			if (File.Exists(path))
			{
				File.Delete(path);
			}

			File.WriteAllText(path, data, Encoding.UTF8);
		}

		public Activation GetPersistent()
		{
			try
			{
				string path = persistentLicensePathProvider.GetPath();
				bool fileExists = File.Exists(path);
				Log.Info($"License file location has been resolved to [{path}], file exists: {fileExists}");

				if (!fileExists)
				{
					// A missing file and an unreadable or malformed file both give null, so
					// callers cannot tell them apart.
					return null;
				}

				return JsonConvert.DeserializeObject<Activation>(File.ReadAllText(path));
			}
			catch (Exception ex)
			{
				// Assume failure to read via File.ReadAllText means non-existent
				Log.Error("Exception thrown when attempting to load a serialized activation. We will return null.", ex);
				return null;
			}
		}

		public void RemovePersistent()
		{
			string path = persistentLicensePathProvider.GetPath();
			try
			{
				// File.Delete does not treat a missing file as an error. Other failures, such as a
				// locked file or a missing directory, are logged and dropped.
				File.Delete(path);
			}
			catch (Exception ex)
			{
				// Assume failure will continue indefinitely => don't propagate the exception.
				Log.Error("Could not delete the license file.", ex);
			}
		}
	}
}
