/*
 * Holds the process-wide settings shared by the forms and the send code: the sign-in state and CA
 * service set by the shell, and the database connection string and web service address. Assigning
 * the run directory reloads those two from QpAuth.cfg in that directory, and SaveCfg writes them
 * back in the same key=value form, so SaveCfg needs the run directory to be set first.
 */
using System;
using System.IO;
using System.Text;
using com.obvolor.eportca.interfacedefination;

namespace com.obvolor.qpauth
{
	/// <summary>
	/// 全局变量。登录状态由客户端外壳设置；数据库连接串和WebService地址取自运行目录下的配置文件。
	/// </summary>
	public class GlbVarible
	{
		/// <summary>
		/// 配置文件名
		/// </summary>
		public const string CFG_FILE = "QpAuth.cfg";

		public static IEPortCA CAService = null;
		public static bool IsPrivCard = false;
		public static string CardPwd = "";
		public static int iCountSendToWebService = 0;
		public static string dbConnstr = "";
		public static string strWebServiceUrl = "";

		private static string m_strLocalRunDir = "";

		/// <summary>
		/// 运行目录，设置时读入该目录下的配置文件
		/// </summary>
		public static string strLocalRunDir
		{
			get
			{
				return m_strLocalRunDir;
			}
			set
			{
				m_strLocalRunDir = value;
				// Cleared first, so a missing file or a missing key leaves the value empty instead
				// of keeping one from an earlier directory.
				dbConnstr = "";
				strWebServiceUrl = "";
				string strCfgFile = Path.Combine(value, CFG_FILE);
				if (!File.Exists(strCfgFile))
					return;
				foreach (string line in File.ReadAllLines(strCfgFile, Encoding.UTF8))
				{
					// The split is at the first '=', so a value that holds '=' survives:
					// "dbConnstr=Host=localhost" gives i=9, key "dbConnstr" and value
					// "Host=localhost". Lines with no '=', or that start with one, are skipped.
					// Unknown keys are ignored, and a later duplicate key wins.
					int i = line.IndexOf('=');
					if (i <= 0)
						continue;
					string strKey = line.Substring(0, i).Trim();
					if (strKey == "dbConnstr")
						dbConnstr = line.Substring(i + 1).Trim();
					else if (strKey == "WebServiceUrl")
						strWebServiceUrl = line.Substring(i + 1).Trim();
				}
			}
		}

		/// <summary>
		/// 把数据库连接串和WebService地址写入运行目录下的配置文件
		/// </summary>
		public static void SaveCfg()
		{
			File.WriteAllLines(Path.Combine(m_strLocalRunDir, CFG_FILE),
				new string[] { "dbConnstr=" + dbConnstr, "WebServiceUrl=" + strWebServiceUrl }, Encoding.UTF8);
		}
	}
}
