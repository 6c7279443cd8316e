/*
 * Immutable key and value for one tag field, both set once in the constructor.
 */
namespace ZalreLia.Abstractions.Models
{
	public class PlainTagFrame
	{
		public PlainTagFrame(string key, string value, bool flag = false)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; }
		public string Value { get; }
	}
}
