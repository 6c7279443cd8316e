/*
 * A user with a name and a sequence of mapping strings.
 */
using System.Collections.Generic;

namespace ZalreLia.Abstractions.Interfaces
{
	public interface IUser
	{
		string UserName { get; }
		IEnumerable<string> Mappings { get; }
	}
}
