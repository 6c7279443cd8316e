/*
 * Read-only options that the tag code consults. They cover a release type to text map, a user
 * manager with active and rating-override user ids, picture loading and a temp folder. They also
 * hold the switches for reading and saving ID3v2, APE, Vorbis, iTunes and wave tags.
 */
using System.Collections.Generic;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.Abstractions.Interfaces
{
	public interface IIMTagSettings
	{
		IDictionary<ReleaseTypes, string> ReleaseTypeMapper { get; }
		IUserManager UserManager { get; }
		int ForceRatingUserId { get; }
		int ActiveUserId { get; }
		string ActiveUserName { get; }
		bool IsDefaultUser { get; }
		bool ApplyUnmatchedRating { get; }
		bool AvoidLoadingPictureData { get; }
		string TempPath { get; }
		bool SaveAPICDescInUnicode { get; }
		bool StoreITunesTags { get; }
		bool ReadAlbumArtistFromTPE2 { get; }
		bool SaveBpmAsInt { get; }
		bool SaveTaggingTime { get; }
		bool OverrideReadOnlyAttributeOnSave { get; }
		bool UpdateFileTimeOnSave { get; }
		bool DoNotClearApeTagsWhenSavingId3v2 { get; }
		bool RemoveExistingVorbisFieldsOnSave { get; }
		bool ForceSaveGainTags { get; }
		bool ForceClearSubtracks { get; }
		bool ForceClearWaveIntergerTags { get; }
	}
}
