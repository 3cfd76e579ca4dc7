// Stand-in for the result type of the maker's CA card library.
namespace com.obvolor.eportca
{
	/// <summary>
	/// CA调用结果
	/// </summary>
	public class Result
	{
		public bool blnSucced = false;
	}
}
