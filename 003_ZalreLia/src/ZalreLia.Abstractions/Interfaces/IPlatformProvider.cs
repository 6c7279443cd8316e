/*
 * Reports, as a property, which HostPlatforms value the program runs on.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface IPlatformProvider
	{
		HostPlatforms GetHostPlatform { get; }
	}
}
