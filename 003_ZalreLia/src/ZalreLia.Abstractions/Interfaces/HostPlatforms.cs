/*
 * Host operating systems that a platform provider may report.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public enum HostPlatforms
	{
		Win,
		Linux,
		Mac
	}
}
