/*
 * Decides which file extensions count as audio and supplies the matching open-dialog filter. The
 * extension list is built once in the constructor, with ".wma" added only when the host platform
 * is Windows. IsValidAudioFile lower-cases a path's extension and looks for an exact entry, so
 * "song.MP3" passes while a name with no extension does not. The dialog filter is written out
 * separately for each platform and must be edited together with the list.
 */
using System.Collections.Generic;
using ZalreLia.Abstractions.Interfaces;
using System.IO;

namespace ZalreLia.Helpers
{
	public class SupportedFileExtensions : ISupportedFileExtensions
	{
		private readonly IPlatformProvider _platformProvider;
		private List<string> _allAudioFilesFilterList;
		public List<string> AllAudioFilesFilterList => _allAudioFilesFilterList;

		public SupportedFileExtensions(IPlatformProvider platformProvider)
		{
			_platformProvider = platformProvider;

			_allAudioFilesFilterList = new List<string>{
				".mp3",
				".mpc", 
				".mp+", 
				".mp4", 
				".m4a",
				".m4b",
				".flac",
				".wav",
				".wave",
				".m4p",
				".ogg",
				".aac",
				".ape",
				".wv",
				".aif",
				".aiff",
				".aifc"
			};

			if (platformProvider.GetHostPlatform == HostPlatforms.Win)
			{
				_allAudioFilesFilterList.Add(".wma");
			}
		}

		public bool IsValidAudioFile(string file)
		{
			var ext = Path.GetExtension(file).ToLowerInvariant();

			var result = AllAudioFilesFilterList.IndexOf(ext);

			return (result != -1);
		}

		public string AudioFileFilterOpenDialog
		{
			get
			{
				if (_platformProvider.GetHostPlatform == HostPlatforms.Win)
				{
					return $"Audio files | *.mp3;*.mpc;*.mp+;*.mp4;*.m4a;*.m4b;*.m4p;*.flac;*.wav;*.wave;*.ogg;*.wma;*.aac;*.ape;*.wv;*.aif;*.aiff;*.aifc";
				}
				else
				{
					return $"Audio files | *.mp3;*.mpc;*.mp+;*.mp4;*.m4a;*.m4b;*.m4p;*.flac;*.wav;*.wave;*.ogg;*.aac;*.ape;*.wv;*.aif;*.aiff;*.aifc";
				}
			}
		}

	}
}
