// Stand-in for the enterprise client shell, a host program that is not part of this project.
// It signs in as the shell would (the card kind it is started with, and the card password),
// creates the CA card reader stand-in and opens one module through its constructor and InitForm.
// Usage: QpAuthShell.exe set|del [operator] [card password]
using System;
using System.Windows.Forms;
using com.obvolor.cusdeci.common.interfacedefination;
using com.obvolor.eportca;
using com.obvolor.eportca.interfacedefination;
using com.obvolor.qpauth;
using com.obvolor.qpauth.view;

namespace com.obvolor.qpauth.shell
{
	/// <summary>
	/// 客户端外壳替身
	/// </summary>
	public class QpAuthShell
	{
		/// <summary>
		/// 外壳传给模块的初始化参数
		/// </summary>
		private class InitParameter : IInitParameter
		{
		}

		[STAThread]
		static void Main(string[] args)
		{
			bool bPrivCard = Array.IndexOf(args, "operator") < 0;
			string strPwd = args.Length > (bPrivCard ? 1 : 2) ? args[args.Length - 1] : "";
			Application.Run(Open(args.Length > 0 ? args[0] : "set", bPrivCard, strPwd, new EPortCA(), AppDomain.CurrentDomain.BaseDirectory));
		}

		/// <summary>
		/// 登录后打开模块：set 设置授权，del 删除授权信息
		/// </summary>
		public static Form Open(string module, bool bPrivCard, string pwd, IEPortCA CAService, string runDir)
		{
			GlbVarible.IsPrivCard = bPrivCard;
			GlbVarible.CardPwd = pwd;
			if (module == "del")
			{
				DelAgentFormNew delForm = new DelAgentFormNew(CAService, runDir);
				delForm.InitForm(new InitParameter());
				return delForm;
			}
			SetAgentFormNew setForm = new SetAgentFormNew(CAService, runDir);
			setForm.InitForm(new InitParameter());
			return setForm;
		}
	}
}
