/*
 * Names the four-character ID3v2 frame ids the tag code uses, so each id is spelled once. Ids
 * starting with T are text frames and those starting with W are URL frames. The set mixes frames
 * from more than one ID3v2 version, such as TYER and TORY next to TDRC and TDOR.
 */
namespace ZalreLia.TagFormats.ID3v2
{
	public static class Id3V2Keys
	{
		/// <summary>
		/// APIC carries attached pictures, COMM comments with language and description, and POPM a
		/// rating keyed to an e-mail address.
		/// </summary>
		public const string APIC = "APIC";
		public const string COMM = "COMM";
		public const string NORM = "NORM";
		public const string PCNT = "PCNT";
		public const string POPM = "POPM";
		public const string TALB = "TALB";
		public const string TBPM = "TBPM";
		public const string TCMP = "TCMP";
		public const string TCOM = "TCOM";
		public const string TCON = "TCON";
		public const string TCOP = "TCOP";
		/// <summary>
		/// TDOR, TDRC, TDRL and TDTG are the timestamp frames for original release, recording,
		/// release and tagging time.
		/// </summary>
		public const string TDOR = "TDOR";
		public const string TDRC = "TDRC";
		public const string TDRL = "TDRL";
		public const string TDTG = "TDTG";
		public const string TENC = "TENC";
		public const string TEXT = "TEXT";
		public const string TIPL = "TIPL";
		public const string TIT1 = "TIT1";
		public const string TIT2 = "TIT2";
		public const string TIT3 = "TIT3";
		public const string TKEY = "TKEY";
		public const string TLAN = "TLAN";
		public const string TMCL = "TMCL";
		public const string TMED = "TMED";
		public const string TMOO = "TMOO";
		public const string TOAL = "TOAL";
		public const string TOFN = "TOFN";
		public const string TOLY = "TOLY";
		public const string TOPE = "TOPE";
		public const string TORY = "TORY";
		public const string TOWN = "TOWN";
		public const string TPE1 = "TPE1";
		public const string TPE2 = "TPE2";
		public const string TPE3 = "TPE3";
		public const string TPE4 = "TPE4";
		public const string TPOS = "TPOS";
		public const string TPRO = "TPRO";
		public const string TPUB = "TPUB";
		public const string TRCK = "TRCK";
		public const string TSO2 = "TSO2";
		public const string TSOA = "TSOA";
		public const string TSOP = "TSOP";
		public const string TSOT = "TSOT";
		public const string TSRC = "TSRC";
		public const string TSSE = "TSSE";
		public const string TSST = "TSST";
		public const string TSTU = "TSTU";
		/// <summary>
		/// TXXX holds user-defined text under a description, and WXXX below holds a user-defined
		/// URL the same way.
		/// </summary>
		public const string TXXX = "TXXX";
		/// <summary>
		/// TYER holds only a year, unlike the full timestamps of TDRC.
		/// </summary>
		public const string TYER = "TYER";
		public const string USLT = "USLT";
		public const string WCOM = "WCOM";
		public const string WOAF = "WOAF";
		public const string WOAR = "WOAR";
		public const string WORS = "WORS";
		public const string WPUB = "WPUB";
		public const string WXXX = "WXXX";
	}
}
