/*
 * Keeps an unrecognised frame's body as raw bytes. Loading reads frameSize bytes, and saving
 * writes the base header and then those bytes, with the size taken from the array.
 */
using System.IO;
namespace ZalreLia.TagFormats
{
	public class Id3V2UndefinedFrame: Id3V2BaseTagFrame
	{
		private byte[] data;

        public Id3V2UndefinedFrame( Id3V2FrameHeader header, string key = "" )
            : base ( header, key )
        {
			data = null;
		}

		public override void LoadFromStream( Stream stream, bool unsynchroization = false  )
		{
			base.LoadFromStream ( stream, unsynchroization );
			data = new byte[frameSize];
			stream.Read ( data, 0, data.Length );
		}

		public override void SaveToStream( Stream stream, Id3V2TagModes modes, ZalreLia.Abstractions.Interfaces.IIMTagSettings session )
		{
			base.SaveToStream ( stream, modes, session );
			stream.Write ( data, 0, data.Length );
		}

		/// <summary>
		/// data must be loaded first, since before LoadFromStream or after Clear it is null.
		/// </summary>
		protected override void updateTagSize( Id3V2TagModes modes )
		{
			frameSize = data.Length;
		}

		protected override void Clear()
		{
			data = null;
		}

		protected override bool getExists()
		{
			return data != null;
		}
	}
}
