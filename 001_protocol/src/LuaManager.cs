using System.IO;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Owns the game's Lua state: every wrap is bound before any script runs, then the game's Main.lua
/// starts when the local Lua folders hold it (the game's scripts are content and may be absent).
/// </summary>
public class LuaManager : MonoBehaviour
{
	private LuaState lua;

	public LuaState LuaState { get { return lua; } }

	public void InitStart()
	{
		if (lua != null)
			return;
		lua = new LuaState();
		AddSearchPath(IceLocalTest.ToLuaPath);
		AddSearchPath(IceLocalTest.GameLuaPath);
		lua.Start();
		LuaBinder.Bind(lua);
		if (File.Exists(Path.Combine(IceLocalTest.GameLuaPath, "Main.lua")))
		{
			lua.DoFile("Main.lua");
			CallFunction("Main");
		}
	}

	private void AddSearchPath(string path)
	{
		if (Directory.Exists(path))
			lua.AddSearchPath(path);
	}

	/// <summary>
	/// Calls a global or dotted ("Module.func") Lua function; null when Lua defines no such function.
	/// </summary>
	public object[] CallFunction(string funcName, params object[] args)
	{
		if (lua == null)
			return null;
		LuaFunction func = lua.GetFunction(funcName, false);
		if (func == null)
			return null;
		using (func)
			return func.LazyCall(args);
	}

	/// <summary>
	/// Runs a chunk and hands back the global table it defines under name; the caller disposes it.
	/// </summary>
	public LuaTable GetLuaTable(string source, string name)
	{
		lua.DoString(source, name);
		return lua.GetTable(name, false);
	}

	void OnDestroy()
	{
		if (lua == null)
			return;
		lua.Dispose();
		lua = null;
	}
}
