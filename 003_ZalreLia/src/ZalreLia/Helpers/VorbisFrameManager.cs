/*
 * Loads and saves, as JSON, the Vorbis frame mapping held in the static
 * VorbisFrameMapper.FrameConverter. Init replaces it from the file and calls InitDefaults when the
 * file is missing, unreadable or invalid, or when it deserializes to null. Save writes the mapping
 * back and lets any error reach the caller.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.TagFormats;
using Newtonsoft.Json;
using System.IO;

namespace ZalreLia.Helpers
{
	public class VorbisFrameManager : IVorbisFrameManager
	{
		public void Init(string filename)
		{
			if (File.Exists(filename))
			{
				try
				{
					var json = File.ReadAllText(filename);

					VorbisFrameMapper.FrameConverter.Clear();

					VorbisFrameMapper.FrameConverter = JsonConvert
						.DeserializeObject<VorbisFrameConverter>(json) ?? throw new JsonException("empty mapping file");
				}
				catch
				{
					VorbisFrameMapper.FrameConverter.InitDefaults();
				}
			}
			else
			{
				VorbisFrameMapper.FrameConverter.InitDefaults();
			}
		}

		public void Save(string filename)
		{
			try
			{
				var json = JsonConvert.SerializeObject(VorbisFrameMapper.FrameConverter);

				File.WriteAllText(filename, json);
			}
			catch
			{
				throw;
			}
		}
	}
}
