namespace com.obvolor.qpauth.bll
{
	/// <summary>
	/// 授权处理对象：两个窗体在连接数据库时创建它，重连时丢弃它
	/// </summary>
	public class AgentProcessor
	{
	}
}
