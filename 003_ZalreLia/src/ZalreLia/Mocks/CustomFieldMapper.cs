/*
 * An ICustomFieldMapper holding ten settable custom field map strings with no logic; each stays
 * null until assigned, so consumers must allow for null.
 */
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.Mocks
{
	public class CustomFieldMapper : ICustomFieldMapper
	{
		public string CustomFieldMap1 { get; set; }
		public string CustomFieldMap2 { get; set; }
		public string CustomFieldMap3 { get; set; }
		public string CustomFieldMap4 { get; set; }
		public string CustomFieldMap5 { get; set; }
		public string CustomFieldMap6 { get; set; }
		public string CustomFieldMap7 { get; set; }
		public string CustomFieldMap8 { get; set; }
		public string CustomFieldMap9 { get; set; }
		public string CustomFieldMap10 { get; set; }
	}
}
