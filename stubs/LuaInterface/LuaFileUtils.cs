// Stand-in for ToLua's LuaInterface.LuaFileUtils: the loader through which LuaState reads every chunk
// (DoFile and require); the game sets Instance to its own loader. Without one nothing is read.
namespace LuaInterface
{
	public class LuaFileUtils
	{
		public static LuaFileUtils Instance { get; set; } = new LuaFileUtils();

		public virtual byte[] ReadFile(string fileName) { return null; }
	}
}
