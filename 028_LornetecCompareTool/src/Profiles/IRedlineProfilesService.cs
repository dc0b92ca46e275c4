/*
 * Contract for managing named redline profiles: reading one, all or the default, adding, saving,
 * renaming, deleting and importing from JSON text. Delete, save, rename and add each return a
 * bool, and ProfilesChanged signals changes.
 */
using System.Collections.Generic;

namespace Lornetec.CompareTool.Profiles
{
	public interface IRedlineProfilesService
	{
		string DefaultProfileName { get; set; }

		bool CanChangeDefault { get; }

		bool BaseAdminProfilesOnlyEnabled { get; }

		bool DeleteProfile( string name );
		
		RedlineProfileSettings GetDefaultProfile();
		RedlineProfileSettings GetProfile( string name );
		
		IEnumerable<RedlineProfileSettings> GetProfiles();

		bool SaveProfile( RedlineProfileSettings redlineProfileSettings );
		
		bool RenameProfile( string oldName, string newName );
		
		bool AddProfile( RedlineProfileSettings redlineProfileSettings );

		RedlineProfileSettings Import( string json );

		event System.EventHandler<ProfilesChangedEventArgs> ProfilesChanged;
	}
}
