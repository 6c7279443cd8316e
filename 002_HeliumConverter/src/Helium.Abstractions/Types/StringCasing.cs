/*
 * Casing choices for translated strings; its only member is Normal.
 */
namespace Helium.Abstractions.Types
{
    public enum StringCasing
    {
        Normal
    }
}
