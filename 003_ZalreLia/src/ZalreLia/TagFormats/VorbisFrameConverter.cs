/*
 * Holds, for each tag property, the list of Vorbis comment keys tied to it, as public mutable
 * fields. Every list is empty after construction. InitDefaults replaces each field with a new list
 * of default keys, and Clear empties the current lists in place without restoring anything.
 * Because InitDefaults assigns new list objects, code that kept a reference to an earlier list
 * still sees the old contents, while Clear affects every holder of the current lists. All default
 * keys are upper case, which is the form VorbisCommentField.LoadFromStream gives to the keys it
 * reads.
 */
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
	public class VorbisFrameConverter
	{
		/// <summary>
		/// Each field starts as an empty list, so no property has any keys until InitDefaults runs.
		/// </summary>
		public List<string> ArtistList = new List<string>();
		public List<string> TitleList = new List<string>();
		public List<string> IsrcList = new List<string>();
		public List<string> AlbumList = new List<string>();
		public List<string> CommentList = new List<string>();
		public List<string> GenreList = new List<string>();
		public List<string> LyricsList = new List<string>();
		public List<string> SubtitleList = new List<string>();
		public List<string> AlbumArtistList = new List<string>();
		public List<string> RemixList = new List<string>();
		public List<string> AlbumSortOrderList = new List<string>();
		public List<string> ArtistSortOrderList = new List<string>();
		public List<string> TitleSortOrderList = new List<string>();
		public List<string> BandOrchestraList = new List<string>();
		public List<string> BiographyList = new List<string>();
		public List<string> BpmList = new List<string>();
		public List<string> ComposerList = new List<string>();
		public List<string> ConductorList = new List<string>();
		public List<string> CopyrightList = new List<string>();
		public List<string> EncodedByList = new List<string>();
		public List<string> LyricistList = new List<string>();
		public List<string> MoodList = new List<string>();
		public List<string> OriginalFilenameList = new List<string>();
		public List<string> PreferenceList = new List<string>();
		public List<string> PublisherList = new List<string>();
		public List<string> SituationList = new List<string>();
		public List<string> StudioList = new List<string>();
		public List<string> TempoList = new List<string>();
		public List<string> OriginalTitleList = new List<string>();
		public List<string> OriginalArtistList = new List<string>();
		public List<string> ArtistUrlList = new List<string>();
		public List<string> AudioFileUrlList = new List<string>();
		public List<string> OriginalLyricistList = new List<string>();
		public List<string> LanguageList = new List<string>();
		public List<string> PartOfSeriesList = new List<string>();
		public List<string> SubtracksList = new List<string>();
		public List<string> AlbumSubtitleList = new List<string>();
		public List<string> AlbumVersionList = new List<string>();
		public List<string> MediaList = new List<string>();
		public List<string> SoftwareSettingsList = new List<string>();
		public List<string> AlbumArtistSortOrderList = new List<string>();
		public List<string> Custom1List = new List<string>();
		public List<string> Custom2List = new List<string>();
		public List<string> Custom3List = new List<string>();
		public List<string> Custom4List = new List<string>();
		public List<string> Custom5List = new List<string>();
		public List<string> Custom6List = new List<string>();
		public List<string> Custom7List = new List<string>();
		public List<string> Custom8List = new List<string>();
		public List<string> Custom9List = new List<string>();
		public List<string> Custom10List = new List<string>();
		public List<string> InitialKeyList = new List<string>();
		public List<string> PuidList = new List<string>();
		public List<string> ContentGroupDescriptionList = new List<string>();
		public List<string> CommercialUrlList = new List<string>();
		public List<string> RadioStationUrlList = new List<string>();
		public List<string> PublisherUrlList = new List<string>();
		public List<string> InvolvedPeoplesList = new List<string>();
		public List<string> MusicianCreditsList = new List<string>();
		public List<string> OwnerList = new List<string>();
		public List<string> ProducedNoticeList = new List<string>();
		public List<string> CatalogNumberList = new List<string>();
		public List<string> MultipleArtistList = new List<string>();
		public List<string> TrackNumberList = new List<string>();
		public List<string> CdList = new List<string>();
		public List<string> RatingList = new List<string>();
		public List<string> ObscureList = new List<string>();
		public List<string> ReleaseTypeList = new List<string>();
		public List<string> ReleaseDateList = new List<string>();
		public List<string> TaggingTimeList = new List<string>();
		public List<string> RecordingDateList = new List<string>();
		public List<string> OriginalRecordingDateList = new List<string>();
		public List<string> QualityList = new List<string>();
		public List<string> MbRecordingIdList = new List<string>();
		public List<string> MbArtistIdList = new List<string>();
		public List<string> MbAlbumIdList = new List<string>();
		public List<string> AcoustIdList = new List<string>();
		public List<string> AcoustIdFingerprintList = new List<string>();
		public List<string> AccurateRipIdList = new List<string>();
		public List<string> DiscogsReleaseIdList = new List<string>();
		public List<string> DiscogsArtistIdList = new List<string>();

		/// <summary>
		/// The same list objects stay assigned, so references held elsewhere see them emptied. No
		/// keys come back until InitDefaults is called again.
		/// </summary>
		public void Clear()
		{
			ArtistList.Clear();
			TitleList.Clear();
			IsrcList.Clear();
			AlbumList.Clear();
			CommentList.Clear();
			GenreList.Clear();
			LyricsList.Clear();
			SubtitleList.Clear();
			AlbumArtistList.Clear();
			RemixList.Clear();
			AlbumSortOrderList.Clear();
			ArtistSortOrderList.Clear();
			TitleSortOrderList.Clear();
			BandOrchestraList.Clear();
			BiographyList.Clear();
			BpmList.Clear();
			ComposerList.Clear();
			ConductorList.Clear();
			CopyrightList.Clear();
			EncodedByList.Clear();
			LyricistList.Clear();
			MoodList.Clear();
			OriginalFilenameList.Clear();
			PreferenceList.Clear();
			PublisherList.Clear();
			SituationList.Clear();
			StudioList.Clear();
			TempoList.Clear();
			OriginalTitleList.Clear();
			OriginalArtistList.Clear();
			ArtistUrlList.Clear();
			AudioFileUrlList.Clear();
			OriginalLyricistList.Clear();
			LanguageList.Clear();
			PartOfSeriesList.Clear();
			SubtracksList.Clear();
			AlbumSubtitleList.Clear();
			AlbumVersionList.Clear();
			MediaList.Clear();
			SoftwareSettingsList.Clear();
			AlbumArtistSortOrderList.Clear();
			Custom1List.Clear();
			Custom2List.Clear();
			Custom3List.Clear();
			Custom4List.Clear();
			Custom5List.Clear();
			Custom6List.Clear();
			Custom7List.Clear();
			Custom8List.Clear();
			Custom9List.Clear();
			Custom10List.Clear();
			InitialKeyList.Clear();
			PuidList.Clear();
			ContentGroupDescriptionList.Clear();
			CommercialUrlList.Clear();
			RadioStationUrlList.Clear();
			PublisherUrlList.Clear();
			InvolvedPeoplesList.Clear();
			MusicianCreditsList.Clear();
			OwnerList.Clear();
			ProducedNoticeList.Clear();
			CatalogNumberList.Clear();
			MultipleArtistList.Clear();
			TrackNumberList.Clear();
			CdList.Clear();
			RatingList.Clear();
			ObscureList.Clear();
			ReleaseTypeList.Clear();
			ReleaseDateList.Clear();
			TaggingTimeList.Clear();
			RecordingDateList.Clear();
			OriginalRecordingDateList.Clear();
			QualityList.Clear();
			MbRecordingIdList.Clear();
			MbArtistIdList.Clear();
			MbAlbumIdList.Clear();
			AcoustIdList.Clear();
			AcoustIdFingerprintList.Clear();
			AccurateRipIdList.Clear();
			DiscogsReleaseIdList.Clear();
			DiscogsArtistIdList.Clear();
		}


		/// <summary>
		/// Overwrites every field with a freshly built list and discards anything added earlier.
		/// Calling it again rebuilds the same defaults.
		/// </summary>
		public void InitDefaults()
		{
			 ArtistList = new List<string>
				{
					"ARTIST",
				};

			 TitleList = new List<string>
				{
					"TITLE"
				};

			 IsrcList = new List<string>
				{
					"ISRC",
				};

			 AlbumList = new List<string>
				{
					"ALBUM"
				};

			 CommentList = new List<string>
				{
					"COMMENT"
				};

			 GenreList = new List<string>
				{
					"GENRE"
				};

			 LyricsList = new List<string>
				{
					"LYRICS"
				};

			 // PART is in VorbisCommentField's known list but SUBTITLE is not, so a SUBTITLE entry
			 // reports IsCopyNeeded as true. H2_SUBTITLE is known but does not appear here.
			 SubtitleList = new List<string>
				{
					"PART",
					"SUBTITLE"
				};

			 // WM/ALBUMARTIST keeps its slash as part of the key, because loading only trims the
			 // key and upper-cases it. It is not in VorbisCommentField's known list.
			 AlbumArtistList = new List<string>
				{
					"ALBUM ARTIST",
					"ALBUMARTIST",
					"H2_ALBUM_ARTIST",
					"WM/ALBUMARTIST"
				};

			 // The long key contains spaces and commas. Loading trims only its ends, so a stored
			 // key must equal this text exactly once upper-cased.
			 RemixList = new List<string>
				{
					"VERSION",
					"INTERPRETED, REMIXED, OR OTHERWISE MODIFIED BY",
					"REMIXEDBY"
				};

			 AlbumSortOrderList = new List<string>
				{
					"ALBUMSORTORDER",
					"H2_ASO"
				};

			 // Only ARTISTSORT and H2_ARSO are in VorbisCommentField's known list, so an
			 // ARTISTSORTORDER entry counts as unknown there.
			 ArtistSortOrderList = new List<string>
				{
					"ARTISTSORT",//THIS IS CORRECT, DO NOT CHANGE
					"ARTISTSORTORDER",
					"H2_ARSO"
				};

			 TitleSortOrderList = new List<string>
				{
					"TITLESORTORDER",
					"H2_TSO",
				};

			 // Holds only ENSEMBLE. H2_BAND_ORCH is in the known list but is not one of these
			 // keys.
			 BandOrchestraList = new List<string>
				{
					"ENSEMBLE",

				};

			 BiographyList = new List<string>
				{
					"BIOGRAPHY",
					"H2_BIO"
				};

			 BpmList = new List<string>
				{
					"BPM"
				};

			 ComposerList = new List<string>
				{
					"COMPOSER"
				};

			 ConductorList = new List<string>
				{
					"CONDUCTOR"
				};

			 CopyrightList = new List<string>
				{
					"COPYRIGHT"
				};

			 // Of these three spellings, only ENCODED-BY is in VorbisCommentField's known list.
			 // H2_ENCODEDBY is known but is not listed here.
			 EncodedByList = new List<string>
				{
					"ENCODED-BY",
					"ENCODED BY",
					"ENCODEDBY"
				};

			 LyricistList = new List<string>
				{
					"LYRICIST"
				};

			 MoodList = new List<string>
				{
					"MOOD"
				};

			 OriginalFilenameList = new List<string>
				{
					"ORIGINALFILENAME",
					"H2_ORIGINAL_FILENAME"
				};

			 PreferenceList = new List<string>
				{
					"PREFERENCE",
					"H2_PREFERENCE"
				};

			 PublisherList = new List<string>
				{
					"PUBLISHER",
					"ORGANIZATION"
				};

			 SituationList = new List<string>
				{
					"SITUATION",
					"H2_SITUATION"
				};

			 // The studio property uses the LOCATION key.
			 StudioList = new List<string>
				{
					"LOCATION"
				};

			 TempoList = new List<string>
				{
					"TEMPO",
					"H2_TEMPO"
				};

			 OriginalTitleList = new List<string>
				{
					"ORIGINALTITLE",
					"H2_ORIGINAL_TITLE"
				};

			 OriginalArtistList = new List<string>
				{
					"ORIGINALARTIST", //THIS IS CORRECT, DO NOT CHANGE
					"H2_ORIGINAL_ARTIST"
				};

			 // The artist URL uses AUTHORURL. H2_ARTIST_URL is known but is not included.
			 ArtistUrlList = new List<string>
				{
					"AUTHORURL"
				};

			 AudioFileUrlList = new List<string>
				{
					"AUDIOFILEURL"
				};

			 OriginalLyricistList = new List<string>
				{
					"ORIGINALLYRICIST",
					"H2_ORIGINAL_LYRICIST"
				};

			 LanguageList = new List<string>
				{
					"LANGUAGE",
					"H2_LANGUAGE"
				};

			 // PART_OF_SERIES is in VorbisCommentField's known list, while H2_PART_OF_SERIES is
			 // not.
			 PartOfSeriesList = new List<string>
				{
					"PART_OF_SERIES",
					"H2_PART_OF_SERIES"
				};

			 SubtracksList = new List<string>
				{
					"H2_SUBTRACKS"
				};

			 AlbumSubtitleList = new List<string>
				{
					"ALBUMSUBTITLE",
					"H2_ALBUM_SUBTITLE"
				};

			 AlbumVersionList = new List<string>
				{
					"ALBUMVERSION"
				};

			 // SOURCE is not in VorbisCommentField's known list, while SOURCEMEDIA is.
			 MediaList = new List<string>
				{
					"SOURCEMEDIA",
					"SOURCE"
				};

			 // Software settings use ENCODING, which is separate from the ENCODED-BY key in
			 // EncodedByList. H2_SOFTWARE_SETTINGS is known but absent here.
			 SoftwareSettingsList = new List<string>
				{
					"ENCODING"
				};

			 AlbumArtistSortOrderList = new List<string>
				{
					"ALBUMARTISTSORT",
					"ALBUMARTISTSORTORDER",
					"H2_ALBUM_ARTIST_SORT_ORDER"
				};

			 // Custom1List through Custom10List each pair CUSTOM_n with H2_CUSTOM_n. None of these
			 // keys is in VorbisCommentField's known list, so such entries report IsCopyNeeded as
			 // true.
			 Custom1List = new List<string>
				{
					"CUSTOM_1",
					"H2_CUSTOM_1"
				};
			 Custom2List = new List<string>
				{
					"CUSTOM_2",
					"H2_CUSTOM_2"
				};

			 Custom3List = new List<string>
				{
					"CUSTOM_3",
					"H2_CUSTOM_3"
				};

			 Custom4List = new List<string>
				{
					"CUSTOM_4",
					"H2_CUSTOM_4"
				};
			 Custom5List = new List<string>
				{
					"CUSTOM_5",
					"H2_CUSTOM_5"
				};
			 Custom6List = new List<string>
				{
					"CUSTOM_6",
					"H2_CUSTOM_6"
				};

			 Custom7List = new List<string>
				{
					"CUSTOM_7",
					"H2_CUSTOM_7"
				};

			 Custom8List = new List<string>
				{
					"CUSTOM_8",
					"H2_CUSTOM_8"
				};
			 Custom9List = new List<string>
				{
					"CUSTOM_9",
					"H2_CUSTOM_9"
				};
			 Custom10List = new List<string>
				{
					"CUSTOM_10",
					"H2_CUSTOM_10"
				};

			 // INITIALKEY is not in VorbisCommentField's known list.
			 InitialKeyList = new List<string>
				{
					"INITIALKEY",
				};

			 PuidList = new List<string>
				{
					"MUSICIP_PUID"
				};

			 // Holds both CONTENTGROUPDESCRIPTION and the variant CONTENCTGROUPDESCRIPTION, so
			 // either key read from a stream is present in this list. Both also appear in
			 // VorbisCommentField's known list.
			 ContentGroupDescriptionList = new List<string>
				{
					"CONTENTGROUPDESCRIPTION",  //THIS IS CORRECT, DO NOT CHANGE
					"CONTENCTGROUPDESCRIPTION",
					"H2_CONTENTGROUPDESCRIPTION"
				};

			 CommercialUrlList = new List<string>
				{
					"COMMERCIALURL",
					"H2_COMMERCIAL_URL"
				};

			 RadioStationUrlList = new List<string>
				{
					"RADIOSTATIONURL",
				};

			 PublisherUrlList = new List<string>
				{
					"PUBLISHERURL",
					"H2_PUBLISHERURL"
				};

			 InvolvedPeoplesList = new List<string>
				{
					"INVOLVEDPEOPLES",//THIS IS CORRECT, DO NOT CHANGE
					"H2_TIPL"
				};

			 MusicianCreditsList = new List<string>
				{
					"MUSICIANCREDITS",//THIS IS CORRECT, DO NOT CHANGE
					"H2_TMCL"
				};
			 OwnerList = new List<string>
				{
					"FILEOWNER",
					"H2_FILEOWNER"
				};
			 ProducedNoticeList = new List<string>
				{
					"PRODUCEDNOTICE",
					"H2_PRODUCEDNOTICE"
				};

			 // CATALOG NUMBER contains a space, which the key must keep. H2_CATALOG_NUMBER is
			 // known but is not listed.
			 CatalogNumberList = new List<string>
				{
					"LABELNO", //THIS IS CORRECT, DO NOT CHANGE
					"CATALOG NUMBER",
				};

			 // H2_MULTIPLE_ARTISTS is the only key here and is not in VorbisCommentField's known
			 // list.
			 MultipleArtistList = new List<string>
				{
					"H2_MULTIPLE_ARTISTS"
				};

			 TrackNumberList = new List<string>
				{
					"TRACKNUMBER",
				};

			 // DISC is not in the known list. DISCTOTAL, an integer field in VorbisCommentField,
			 // has no list in this class.
			 CdList = new List<string>
				{
					"DISCNUMBER",  //THIS IS CORRECT, DO NOT CHANGE
					"DISC",
				};

			 // When a VorbisCommentField loads H2_RATING, integer content goes through
			 // UpsizeSmallRating. RATING is in the known list but is not included here.
			 RatingList = new List<string>
				{
					"H2_RATING"
				};

			 // OBSCURE is an integer field in VorbisCommentField, so "0" or "-1" counts as absent.
			 // Neither OBSCURE nor H2_OBSCURE is in its known list.
			 ObscureList = new List<string>
				{
					"OBSCURE",
					"H2_OBSCURE"
				};

			 // RELEASE_TYPE is both known and an integer field; H2_RELEASE_TYPE is neither.
			 ReleaseTypeList = new List<string>
				{
					"RELEASE_TYPE",
					"H2_RELEASE_TYPE"
				};

			 ReleaseDateList = new List<string>
				{
					"RELEASEYEAR",
					"H2_RELEASE_YEAR"
				};

			 TaggingTimeList = new List<string>
				{
					"TAGGING_TIME",
					"H2_TAGGING_TIME"
				};

			 // The recording date uses only DATE. The original recording date below uses ORIGYEAR
			 // and H2_ORIGINAL_DATE.
			 RecordingDateList = new List<string>
				{
					"DATE",
				};

			 OriginalRecordingDateList = new List<string>
				{
					"ORIGYEAR",
					"H2_ORIGINAL_DATE"
				};

			 // QUALITY is known and is an integer field. H2_QUALITY is not known.
			 QualityList = new List<string>
				{
					"QUALITY",
					"H2_QUALITY"
				};

			 // The MusicBrainz, AcoustID, AccurateRip and Discogs lists from here to the end each
			 // hold one key, and none of those keys is in VorbisCommentField's known list.
			 MbRecordingIdList = new List<string>
				{
					"MUSICBRAINZ_TRACKID",
				};

			 MbArtistIdList = new List<string>
				{
					"MUSICBRAINZ_ARTISTID",
				};

			 MbAlbumIdList = new List<string>
				{
					"MUSICBRAINZ_ALBUMID",
				};

			 AcoustIdList = new List<string>
				{
					"ACOUSTID_ID",
				};
			 AcoustIdFingerprintList = new List<string>
				{
					"ACOUSTID_FINGERPRINT",
				};

			 AccurateRipIdList = new List<string>
				{
					"ACCURATERIPDISCID",
				};

			 DiscogsReleaseIdList = new List<string>
				{
					"DISCOGS_RELEASEID",
				};

			 DiscogsArtistIdList = new List<string>
				{
					"DISCOGS_ARTISTID",
				};
		}
	}
}
