/*
 * Builds IMAudioFile instances from the tag settings, custom field mapper and logger given at
 * construction. Each call gets a fresh Id3V2TagModes with compatible mode, ID3v2.4 saving and
 * Unicode switched on, so edits to one file's modes never reach another. Create and
 * CreateWithID3v2TagModes produce identical objects. Load passes no logger and reads the file
 * before returning it.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Factories;

namespace ZalreLia.Factories
{
	public class IMAudioFileFactory : IIMAudioFileFactory
	{
		private readonly IIMTagSettings _tagSettings;
		private readonly ICustomFieldMapper _customFieldMapper;
		private readonly ITagLogger _tagLogger;

		public IMAudioFileFactory(IIMTagSettings tagSettings, ICustomFieldMapper customFieldMapper, ITagLogger tagLogger)
		{
			_tagSettings = tagSettings;
			_customFieldMapper = customFieldMapper;
			_tagLogger = tagLogger;
		}

		public IIMAudioFile Create()
		{
			return new IMAudioFile(TagModes, _tagSettings, _customFieldMapper, false, _tagLogger);
		}

		public IIMAudioFile Load(string filename)
		{
			var imAudioFile = new IMAudioFile(TagModes, _tagSettings, _customFieldMapper, false, null);

			imAudioFile.LoadFile(filename, false);

			return imAudioFile;
		}

		public IIMAudioFile CreateWithID3v2TagModes()
		{
			return new IMAudioFile(TagModes, _tagSettings, _customFieldMapper, false, _tagLogger);
		}

		private ZalreLia.TagFormats.Id3V2TagModes TagModes
		{
			get
			{
				return new ZalreLia.TagFormats.Id3V2TagModes
				{
					CompatibleMode = true,
					SaveId3V24 = true,
					SaveInUnicode = true
				};
			}
		}

	}
}
