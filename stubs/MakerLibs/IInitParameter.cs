// Stand-in for the parameter interface of the maker's common library: the client shell hands one
// to each module through InitForm; the modules call none of its members.
namespace com.obvolor.cusdeci.common.interfacedefination
{
	/// <summary>
	/// 模块初始化参数
	/// </summary>
	public interface IInitParameter
	{
	}
}
