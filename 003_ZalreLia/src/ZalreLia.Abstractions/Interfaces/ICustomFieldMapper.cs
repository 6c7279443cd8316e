/*
 * Exposes ten read-only strings, CustomFieldMap1 to CustomFieldMap10, one per numbered slot, in
 * step with the ten custom tag fields.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface ICustomFieldMapper
	{
		string CustomFieldMap1 { get; }
		string CustomFieldMap2 { get; }
		string CustomFieldMap3 { get; }
		string CustomFieldMap4 { get; }
		string CustomFieldMap5 { get; }
		string CustomFieldMap6 { get; }
		string CustomFieldMap7 { get; }
		string CustomFieldMap8 { get; }
		string CustomFieldMap9 { get; }
		string CustomFieldMap10 { get; }
	}
}
