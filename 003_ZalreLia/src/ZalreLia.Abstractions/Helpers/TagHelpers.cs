/*
 * Converts between IMPictureTypes values and their display keys, and between image MIME types and
 * file extensions. The key table is indexed by the enum's numeric value, so lookups in both
 * directions depend on the table order matching the enum from Other (0) to PublisherLogo (20).
 * Unknown input falls back to Other or to jpg.
 */
using System;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.Abstractions.Helpers
{
	public static class TagHelpers
	{
		/// <summary>
		/// Index i holds the key for IMPictureTypes value i; reordering entries changes which type
		/// each key maps to.
		/// </summary>
		private static readonly string[] PictureTypeKeys =
		{
			"Cover Art (Other)",
			"Cover Art (Icon)",
			"Cover Art (Other Icon)",
			"Cover Art (Front)",
			"Cover Art (Back)",
			"Cover Art (Leaflet)",
			"Cover Art (Media)",
			"Cover Art (Lead)",
			"Cover Art (Artist)",
			"Cover Art (Conductor)",
			"Cover Art (Band)",
			"Cover Art (Composer)",
			"Cover Art (Lyricist)",
			"Cover Art (Studio)",
			"Cover Art (Recording)",
			"Cover Art (Performance)",
			"Cover Art (Movie Scene)",
			"Cover Art (Colored Fish)",
			"Cover Art (Illustration)",
			"Cover Art (Band Logo)",
			"Cover Art (Publisher Logo)"
		};

		public static string PictureTypeDisplayName(IMPictureTypes type)
		{
			int index = (int)type;
			// Values past the table, such as ByteInvalid (255), fall back to the Other key.
			if (index < 0 || index >= PictureTypeKeys.Length)
			{
				index = (int)IMPictureTypes.Other;
			}

			return PictureTypeKeys[index];
		}

		public static IMPictureTypes GetPictureTypeFromString(string pictureType)
		{
			if (string.IsNullOrEmpty(pictureType))
			{
				return IMPictureTypes.Other;
			}

			// Surrounding NULs and spaces are trimmed and case is ignored, so "cover art (front)"
			// with a trailing NUL yields FrontCover; no match gives Other.
			string key = pictureType.Trim('\0', ' ');
			for (int i = 0; i < PictureTypeKeys.Length; i++)
			{
				if (string.Equals(PictureTypeKeys[i], key, StringComparison.OrdinalIgnoreCase))
				{
					return (IMPictureTypes)i;
				}
			}

			return IMPictureTypes.Other;
		}

		public static string GetFileExtensionForPicture(string mimeType)
		{
			if (string.IsNullOrEmpty(mimeType))
			{
				return "jpg";
			}

			// The optional image/ prefix is dropped after lowercasing, so "image/PNG" and "png"
			// both give png, while "image/jpeg", null and unknown types give jpg.
			string type = mimeType.Trim('\0', ' ').ToLowerInvariant();
			if (type.StartsWith("image/", StringComparison.Ordinal))
			{
				type = type.Substring("image/".Length);
			}

			switch (type)
			{
				case "png":
					return "png";
				case "gif":
					return "gif";
				case "bmp":
				case "bitmap":
					return "bmp";
				case "ico":
					return "ico";
				default:
					return "jpg";
			}
		}
	}
}
