/*
 * Translates between ID3v1 genre bytes and genre names using one fixed table of 192 names. Genre
 * maps a byte to a name and Index maps a name back to its byte. ITunesGenre handles genre numbers
 * that count from 1 instead of 0. Bytes past the table give an empty string and unknown names give
 * 0xFF, so neither direction throws.
 */
using System;

namespace ZalreLia.TagFormats
{
	public class Id3V1GenreObject
	{
		/// <summary>
		/// A name's position is its genre byte; inserting, removing or reordering entries would
		/// change the meaning of every stored byte from that point on.
		/// </summary>
		private static readonly string[] Genres =
		{
			"Blues", // 0
			"Classic Rock", // 1
			"Country", // 2
			"Dance", // 3
			"Disco", // 4
			"Funk", // 5
			"Grunge", // 6
			"Hip-Hop", // 7
			"Jazz", // 8
			"Metal", // 9
			"New Age", // 10
			"Oldies", // 11
			"Other", // 12
			"Pop", // 13
			"R&B", // 14
			"Rap", // 15
			"Reggae", // 16
			"Rock", // 17
			"Techno", // 18
			"Industrial", // 19
			"Alternative", // 20
			"Ska", // 21
			"Death Metal", // 22
			"Pranks", // 23
			"Soundtrack", // 24
			"Euro-Techno", // 25
			"Ambient", // 26
			"Trip-Hop", // 27
			"Vocal", // 28
			"Jazz+Funk", // 29
			"Fusion", // 30
			"Trance", // 31
			"Classical", // 32
			"Instrumental", // 33
			"Acid", // 34
			"House", // 35
			"Game", // 36
			"Sound Clip", // 37
			"Gospel", // 38
			"Noise", // 39
			"Alternative Rock", // 40
			"Bass", // 41
			"Soul", // 42
			"Punk", // 43
			"Space", // 44
			"Meditative", // 45
			"Instrumental Pop", // 46
			"Instrumental Rock", // 47
			"Ethnic", // 48
			"Gothic", // 49
			"Darkwave", // 50
			"Techno-Industrial", // 51
			"Electronic", // 52
			"Pop-Folk", // 53
			"Eurodance", // 54
			"Dream", // 55
			"Southern Rock", // 56
			"Comedy", // 57
			"Cult", // 58
			"Gangsta", // 59
			"Top 40", // 60
			"Christian Rap", // 61
			"Pop/Funk", // 62
			"Jungle", // 63
			"Native American", // 64
			"Cabaret", // 65
			"New Wave", // 66
			"Psychedelic", // 67
			"Rave", // 68
			"Showtunes", // 69
			"Trailer", // 70
			"Lo-Fi", // 71
			"Tribal", // 72
			"Acid Punk", // 73
			"Acid Jazz", // 74
			"Polka", // 75
			"Retro", // 76
			"Musical", // 77
			"Rock & Roll", // 78
			"Hard Rock", // 79
			"Folk", // 80
			"Folk-Rock", // 81
			"National Folk", // 82
			"Swing", // 83
			"Fast Fusion", // 84
			"Bebop", // 85
			"Latin", // 86
			"Revival", // 87
			"Celtic", // 88
			"Bluegrass", // 89
			"Avantgarde", // 90
			"Gothic Rock", // 91
			"Progressive Rock", // 92
			"Psychedelic Rock", // 93
			"Symphonic Rock", // 94
			"Slow Rock", // 95
			"Big Band", // 96
			"Chorus", // 97
			"Easy Listening", // 98
			"Acoustic", // 99
			"Humour", // 100
			"Speech", // 101
			"Chanson", // 102
			"Opera", // 103
			"Chamber Music", // 104
			"Sonata", // 105
			"Symphony", // 106
			"Booty Bass", // 107
			"Primus", // 108
			"Porn Groove", // 109
			"Satire", // 110
			"Slow Jam", // 111
			"Club", // 112
			"Tango", // 113
			"Samba", // 114
			"Folklore", // 115
			"Ballad", // 116
			"Power Ballad", // 117
			"Rhythmic Soul", // 118
			"Freestyle", // 119
			"Duet", // 120
			"Punk Rock", // 121
			"Drum Solo", // 122
			"A Cappella", // 123
			"Euro-House", // 124
			"Dance Hall", // 125
			"Goa", // 126
			"Drum & Bass", // 127
			"Club-House", // 128
			"Hardcore", // 129
			"Terror", // 130
			"Indie", // 131
			"BritPop", // 132
			"Afro-Punk", // 133
			"Polsk Punk", // 134
			"Beat", // 135
			"Christian Gangsta Rap", // 136
			"Heavy Metal", // 137
			"Black Metal", // 138
			"Crossover", // 139
			"Contemporary Christian", // 140
			"Christian Rock", // 141
			"Merengue", // 142
			"Salsa", // 143
			"Thrash Metal", // 144
			"Anime", // 145
			"JPop", // 146
			"Synthpop", // 147
			"Abstract", // 148
			"Art Rock", // 149
			"Baroque", // 150
			"Bhangra", // 151
			"Big Beat", // 152
			"Breakbeat", // 153
			"Chillout", // 154
			"Downtempo", // 155
			"Dub", // 156
			"EBM", // 157
			"Eclectic", // 158
			"Electro", // 159
			"Electroclash", // 160
			"Emo", // 161
			"Experimental", // 162
			"Garage", // 163
			"Global", // 164
			"IDM", // 165
			"Illbient", // 166
			"Industro-Goth", // 167
			"Jam Band", // 168
			"Krautrock", // 169
			"Leftfield", // 170
			"Lounge", // 171
			"Math Rock", // 172
			"New Romantic", // 173
			"Nu-Breakz", // 174
			"Post-Punk", // 175
			"Post-Rock", // 176
			"Psytrance", // 177
			"Shoegaze", // 178
			"Space Rock", // 179
			"Trop Rock", // 180
			"World Music", // 181
			"Neoclassical", // 182
			"Audiobook", // 183
			"Audio Theatre", // 184
			"Neue Deutsche Welle", // 185
			"Podcast", // 186
			"Indie Rock", // 187
			"G-Funk", // 188
			"Dubstep", // 189
			"Garage Rock", // 190
			"Psybient" // 191
		};

		public string Genre(byte index)
		{
			// Covers every byte from 192 to 255, including the 0xFF that Index returns for unknown
			// names, so Genre(Index(name)) gives an empty string for an unmatched name.
			if (index >= Genres.Length)
			{
				return string.Empty;
			}
			return Genres[index];
		}

		public byte Index(string genre)
		{
			if (string.IsNullOrEmpty(genre))
			{
				return 0xFF;
			}
			// Only outer whitespace is trimmed and case is ignored, so " hip-hop " gives 7; the
			// first matching entry wins.
			string name = genre.Trim();
			for (int i = 0; i < Genres.Length; i++)
			{
				if (string.Equals(Genres[i], name, StringComparison.OrdinalIgnoreCase))
				{
					return (byte)i;
				}
			}
			// Unmatched names, like null or empty input, yield 0xFF, a byte past the table.
			return 0xFF;
		}

		public string ITunesGenre(byte index)
		{
			// Zero has no one-based counterpart and returns an empty string directly.
			if (index == 0)
			{
				return string.Empty;
			}
			// Counting from one, 1 gives Blues (byte 0) and 192 gives Psybient (byte 191), while
			// 193 and above fall past the table and give an empty string.
			return Genre((byte)(index - 1));
		}
	}
}
