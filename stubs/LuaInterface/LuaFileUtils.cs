// Stand-in for ToLua's LuaInterface.LuaFileUtils: the loader through which LuaState reads every chunk
// (DoFile and require); the game sets Instance to its own loader.
namespace LuaInterface
{
	public class LuaFileUtils
	{
		public static LuaFileUtils Instance { get; set; }

		public virtual byte[] ReadFile(string fileName) { return null; }
	}
}
