// Stand-in for the maker's CA card reader library, a device: it holds one card, whose password is
// the setting "EPortCA.CardPwd" in the running program's config file. VERIFYPASSWD compares the
// password it is given with that setting; any other request fails.
using System.Configuration;
using com.obvolor.eportca.interfacedefination;

namespace com.obvolor.eportca
{
	/// <summary>
	/// 读卡器替身
	/// </summary>
	public class EPortCA : IEPortCA
	{
		private string m_strCardPwd = null;

		public void Init()
		{
			m_strCardPwd = ConfigurationManager.AppSettings["EPortCA.CardPwd"];
		}

		public Result AchieveCALink(params string[] args)
		{
			Result result = new Result();
			result.blnSucced = args.Length == 2 && args[0] == "VERIFYPASSWD" && m_strCardPwd != null && args[1] == m_strCardPwd;
			return result;
		}

		public void release()
		{
			m_strCardPwd = null;
		}
	}
}
