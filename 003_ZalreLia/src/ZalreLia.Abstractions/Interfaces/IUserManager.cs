/*
 * Finds users by id, by index or as the default, and maps ids to indexes.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface IUserManager
	{
		IUser GetUserById(int userId);
		int GetUserIndexByUserID(int userId);
		IUser GetUserByIndex(int index);
		IUser GetDefaultUser();
	}
}
