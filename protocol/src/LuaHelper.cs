using UnityEngine;

/// <summary>
/// The managers and helpers that C# and Lua reach through the facade.
/// </summary>
public static class LuaHelper
{
	public static ResourceManager GetResManager()
	{
		return AppFacade._instance == null ? null : AppFacade._instance.ResourceManager;
	}

	public static MapManager GetMapManager()
	{
		return AppFacade._instance == null ? null : AppFacade._instance.MapManager;
	}

	public static GameObject Instantiate(GameObject prefab)
	{
		return Object.Instantiate(prefab);
	}
}
