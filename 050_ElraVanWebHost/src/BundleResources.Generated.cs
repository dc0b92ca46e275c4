/*
 * Supplies the fixed scheme, domain, entry page, local server address and assets folder through
 * which bundled web content is addressed. It exposes them as static members and, through explicit
 * interface members that forward to those statics, as an IBundleResourceProvider. Default holds
 * one shared instance created during type initialization.
 */
#pragma warning disable 1591
namespace ElraVan.WebHost
{
	
	/// <summary>
	///  Represents a set of resources stored inside an application bundle.
	/// </summary>
	public class BundleResources:Lornetec.WebFrame.Abstractions.IBundleResourceProvider
	{
		#region IBundleResourceProvider implementation
		/// <summary>
		/// Each explicit interface property forwards to the static property of the same name, so
		/// values read through the interface and through the class stay identical.
		/// </summary>
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.LocalBundleServerAddress{ get{ return LocalBundleServerAddress;} }
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.SchemeName{ get{ return SchemeName;} }
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.DomainName{ get{ return DomainName;} }
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.BundleEntryPoint{ get{ return BundleEntryPoint;} }
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.LocalFilesRoot{ get{ return LocalFilesRoot;} }
		
		/// <summary>
		/// If true, bundle addresses point to the local bundle server instead of the bundled files.
		/// </summary>
		public bool UseLocalBundleServer{ get; set; } = false;
		
		 /// <summary>
		 /// This function returns the concat-ed string from the given source path.
		 /// </summary>
		string Lornetec.WebFrame.Abstractions.IBundleResourceProvider.GetBundleAddress(string path) => 
		UseLocalBundleServer ? LocalBundleServerAddress + "/" + path:
			$"{SchemeName}://{DomainName}/{path}";
		
		#endregion
		
		#region Singleton instance
		/// <summary>
		/// Default always returns this object, but the public constructor still allows separate
		/// instances, each with its own UseLocalBundleServer flag.
		/// </summary>
		static readonly BundleResources theInstance = new BundleResources();
		
		public static BundleResources Default{ get { return theInstance; }	}
		
		public BundleResources()
		{
			
		}

		#endregion

		#region EntryPoint & Path information
		
		public static string LocalBundleServerAddress { get{ return "http://localhost:3002"; } }
		public static string SchemeName{ get { return "localfiles"; }	}
		public static string DomainName{ get { return "lornetec"; }	}
		public static string BundleEntryPoint{ get { return "index.html"; }	}
		/// <summary>
		/// This is recomputed on every read from the application base directory; for example, a
		/// base directory of C:\App\ gives C:\App\assets.
		/// </summary>
		public static string LocalFilesRoot { get { return System.IO.Path.Combine( System.AppDomain.CurrentDomain.BaseDirectory, "assets" ); }	}
		
		public static string BundleAddress { get { return GetAddress( BundleEntryPoint ); }	}
		public static string GetAddress(string basePath)
		{
			return $"{SchemeName}://{DomainName}/{basePath}";
		}
		
		#endregion
	}
}
#pragma warning restore 1591
