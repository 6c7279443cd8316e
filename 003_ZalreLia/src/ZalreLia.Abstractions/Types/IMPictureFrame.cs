/*
 * Carries one embedded picture: its raw bytes, description, MIME type, picture kind and a local
 * file path. SaveToFile writes the bytes to a new file named apic_ plus a GUID, with an extension
 * taken from the MIME type.
 */
using System;
using System.IO;
using ZalreLia.Abstractions.Helpers;

namespace ZalreLia.Abstractions.Types
{
	public class IMPictureFrame
	{
		public byte[] Data { get; set; }
		public string Description { get; set; }
		public string MIMEType { get; set; }
		public IMPictureTypes PictureType { get; set; }
		public string LocalFile { get; set; }

		public string SaveToFile(string folder)
		{
			// Null or empty data writes no file and returns an empty string.
			if (Data == null || Data.Length == 0)
			{
				return string.Empty;
			}

			// A null or empty folder means the system temp folder, so image/png data lands there
			// as apic_<guid>.png.
			string targetFolder = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
			string extension = TagHelpers.GetFileExtensionForPicture(MIMEType);
			string filename = Path.Combine(targetFolder, $"apic_{Guid.NewGuid()}.{extension}");
			File.WriteAllBytes(filename, Data);

			return filename;
		}
	}
}
