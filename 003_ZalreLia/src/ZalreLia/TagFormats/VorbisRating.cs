/*
 * Splits "email=number" into Email and Rating. Without a '=' after the first character, Email is
 * empty and the whole string is parsed. A failed parse leaves Rating at 0.
 */
using System;

namespace ZalreLia.TagFormats
{
	public class VorbisRating
	{
		public string Email;
		public int Rating;

		public void Populate(string data)
		{
			Rating = 0;
			int index = data.IndexOf("=",StringComparison.Ordinal);
			if (index > 0)
			{
				Email = data.Substring(0,index);
				int.TryParse(data.Substring(index+1),out Rating);
			}
			else
			{
				Email = string.Empty;
				int.TryParse(data,out Rating);
			}
		}
	}
}
