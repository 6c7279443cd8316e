namespace ZalreLia.Abstractions.Interfaces
{
	public interface IValviDexLogger
	{
		void SetClassName(string className);
		void Debug(string message);
	}
}
