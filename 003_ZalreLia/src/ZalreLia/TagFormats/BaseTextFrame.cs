/*
 * A text tag field holding one string; it reports that it exists only while Content is neither
 * null nor empty.
 */
namespace ZalreLia.TagFormats
{
	public class BaseTextFrame : BaseTagField
	{
		public BaseTextFrame()
		{
		}

		public string Content { get; set; } = string.Empty;

		public virtual void SetContent(string content)
		{
			Content = content;
		}

		protected override bool getExists()
		{
			return !string.IsNullOrEmpty(Content);
		}
	}
}
