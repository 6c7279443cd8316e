/*
 * Provides a working IIMTagSettings for the example host, with fixed defaults for every option, a
 * one-user ExampleUserManager and a platform provider. The user manager keeps its users in a list
 * and treats user ids as list indexes. Id 0 and index 0 both reach the single seeded user, whose
 * name equals the default ActiveUserName. GetUserById and GetUserIndexByUserID check bounds and
 * return null or -1 outside them, while GetUserByIndex and GetDefaultUser read the list directly.
 */
using System.Collections.Generic;
using System.IO;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.Example
{
	// The host's settings: what the converter program keeps in its options.
	public class ExampleSettings : IIMTagSettings
	{
		/// <summary>
		/// Has no initializer and stays null until the host assigns a map.
		/// </summary>
		public IDictionary<ReleaseTypes, string> ReleaseTypeMapper { get; set; }
		public IUserManager UserManager { get; set; } = new ExampleUserManager();
		/// <summary>
		/// -1 is outside the user list's index range, so GetUserById(-1) yields null.
		/// </summary>
		public int ForceRatingUserId { get; set; } = -1;
		public int ActiveUserId { get; set; }
		public string ActiveUserName { get; set; } = "example@localhost";
		public bool IsDefaultUser { get; set; } = true;
		public bool ApplyUnmatchedRating { get; set; } = true;
		public bool AvoidLoadingPictureData { get; set; }
		public string TempPath { get; set; } = Path.GetTempPath();
		public bool SaveAPICDescInUnicode { get; set; } = true;
		public bool StoreITunesTags { get; set; }
		public bool ReadAlbumArtistFromTPE2 { get; set; } = true;
		public bool SaveBpmAsInt { get; set; }
		public bool SaveTaggingTime { get; set; }
		public bool OverrideReadOnlyAttributeOnSave { get; set; }
		public bool UpdateFileTimeOnSave { get; set; } = true;
		public bool DoNotClearApeTagsWhenSavingId3v2 { get; set; }
		public bool RemoveExistingVorbisFieldsOnSave { get; set; }
		public bool ForceSaveGainTags { get; set; }
		public bool ForceClearSubtracks { get; set; }
		public bool ForceClearWaveIntergerTags { get; set; }
	}

	public class ExampleUser : IUser
	{
		public string UserName { get; set; }
		public IEnumerable<string> Mappings { get; set; } = new List<string>();
	}

	public class ExampleUserManager : IUserManager
	{
		public List<ExampleUser> Users { get; } = new List<ExampleUser> { new ExampleUser { UserName = "example@localhost" } };

		public IUser GetUserById(int userId)
		{
			return userId >= 0 && userId < Users.Count ? Users[userId] : null;
		}

		public int GetUserIndexByUserID(int userId)
		{
			return userId >= 0 && userId < Users.Count ? userId : -1;
		}

		public IUser GetUserByIndex(int index)
		{
			// No bounds check: an index outside the list throws ArgumentOutOfRangeException from
			// List<T>.
			return Users[index];
		}

		public IUser GetDefaultUser()
		{
			return Users[0];
		}
	}

	public class ExamplePlatformProvider : IPlatformProvider
	{
		/// <summary>
		/// Every non-Windows system, macOS included, reports Linux, so Mac is never returned.
		/// </summary>
		public HostPlatforms GetHostPlatform => System.OperatingSystem.IsWindows() ? HostPlatforms.Win : HostPlatforms.Linux;
	}
}
