using System;
using System.IO;
using System.Security.Cryptography;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Owns the game's Lua state: every wrap is bound before any script runs, then the game's Main.lua
/// starts. Every chunk (Main.lua and what it requires) is read from the protected package; without
/// the package the package's message is logged and no script runs.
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
		LuaFileUtils.Instance = new ProtectedLoader();
		lua.Start();
		LuaBinder.Bind(lua);
		try
		{
			IceProtectedLua.Initialize();
		}
		catch (Exception e) when (e is InvalidDataException || e is CryptographicException)
		{
			Debug.LogError(e.Message);
			return;
		}
		lua.DoFile("Main.lua");
		CallFunction("Main");
	}

	private sealed class ProtectedLoader : LuaFileUtils
	{
		public override byte[] ReadFile(string fileName)
		{
			return IceProtectedLua.Read(fileName);
		}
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
