namespace SlamCms.Web
{
	/// <summary>
	/// Reads and writes the request and response cookies of the current request.
	/// </summary>
	public interface ICookieManager
	{
		void Set(string name);
		void Set(string name, string value, bool httpOnly = true, bool defaultDomain = false);
		bool Contains(string name);
		void Toggle(string name);
		string Get(string name);
		void Remove(string name, bool httpOnly = true, bool defaultDomain = false);
	}
}
