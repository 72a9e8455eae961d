/*
 * Saves, loads and removes string data by tag, optionally per user.
 */
namespace Swrve
{
	public interface ISwrveStorage
	{
		void Save(string tag, string data, string userId = null);

		string Load(string tag, string userId = null);

		void Remove(string tag, string userId = null);
	}
}
