/*
 * An extension on attribute names that returns false for four fixed WMA attribute names, by exact
 * case-sensitive match, and true for every other name.
 */
namespace ZalreLia.AudioFormats.Wma
{
    public static class WmaHelpers
    {
        public static bool ValidWriteFrame(this string key)
        {
			//https://msdn.microsoft.com/en-us/library/windows/desktop/dd743066(v=vs.85).aspx
			return (
				key != "Signature_Name"
				&& key != "DeviceConformanceTemplate"
				&& key != "WMFSDKVersion"
				&& key != "WMFSDKNeeded"
				);
		}
	}
}
