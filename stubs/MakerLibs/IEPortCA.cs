// Stand-in for the interface of the maker's CA card library (a device library, not part of this
// project). The client shell hands an IEPortCA to the modules; only the called members are here.
using com.obvolor.eportca;

namespace com.obvolor.eportca.interfacedefination
{
	/// <summary>
	/// CA服务接口
	/// </summary>
	public interface IEPortCA
	{
		void Init();

		Result AchieveCALink(params string[] args);

		void release();
	}
}
