/// <summary>
/// Calls into the game's Lua modules by name.
/// </summary>
public static class Util
{
	/// <summary>
	/// Calls module.func(args...) and returns its results; null when the facade or Lua is not up or
	/// Lua defines no such function.
	/// </summary>
	public static object[] CallMethod(string module, string func, params object[] args)
	{
		AppFacade facade = AppFacade._instance;
		if (facade == null || facade.LuaManager == null)
			return null;
		return facade.LuaManager.CallFunction(module + "." + func, args);
	}
}
