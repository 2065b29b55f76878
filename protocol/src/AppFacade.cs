using UnityEngine;

/// <summary>
/// The game's facade: one kept-alive "GameManager" object carries the managers, which C# and Lua
/// reach through AppFacade._instance. LuaManager is set last, once its state runs with every
/// wrap bound, so waiting on it means Lua is ready.
/// </summary>
public class AppFacade
{
	public static AppFacade _instance;

	public GameObject GameManager { get; private set; }
	public ResourceManager ResourceManager { get; private set; }
	public MapManager MapManager { get; private set; }
	public PanelManager PanelManager { get; private set; }
	public NetworkManager NetworkManager { get; private set; }
	public MessageManager MessageManager { get; private set; }
	public LuaManager LuaManager { get; private set; }

	/// <summary>
	/// Starts the facade once; later calls return the running one. A facade whose GameManager was
	/// destroyed (the player quit) is started afresh.
	/// </summary>
	public static AppFacade StartUp()
	{
		if (_instance != null && _instance.GameManager != null)
			return _instance;
		var facade = new AppFacade();
		_instance = facade;
		facade.GameManager = new GameObject("GameManager");
		Object.DontDestroyOnLoad(facade.GameManager);
		facade.ResourceManager = facade.GameManager.AddComponent<ResourceManager>();
		facade.MapManager = facade.GameManager.AddComponent<MapManager>();
		facade.PanelManager = facade.GameManager.AddComponent<PanelManager>();
		facade.MessageManager = facade.GameManager.AddComponent<MessageManager>();
		facade.NetworkManager = facade.GameManager.AddComponent<NetworkManager>();
		LuaManager lua = facade.GameManager.AddComponent<LuaManager>();
		lua.InitStart();
		facade.LuaManager = lua;
		return facade;
	}

	/// <summary>
	/// The start scene's GameManager object did this in the player; scenes are content, so the
	/// facade starts when the first scene has loaded.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Boot()
	{
		StartUp();
	}
}
