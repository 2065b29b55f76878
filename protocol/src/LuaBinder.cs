/// <summary>
/// Registers every wrap of the game into a Lua state, each under the module its namespace names.
/// </summary>
public static class LuaBinder
{
	public static void Bind(LuaInterface.LuaState L)
	{
		L.BeginModule(null);
		DFAWrap.Register(L);
		LuaUIBehaviourWrap.Register(L);
		MapManagerWrap.Register(L);
		MessageManagerWrap.Register(L);
		NavUtilWrap.Register(L);
		NetworkManagerWrap.Register(L);
		PanelManagerWrap.Register(L);
		Particle2DWrap.Register(L);
		UnityAdsHelperWrap.Register(L);
		L.BeginModule("UnityEngine");
		UnityEngine_AnimationBlendModeWrap.Register(L);
		L.EndModule();
		L.BeginModule("landaren");
		landaren_player_tWrap.Register(L);
		L.EndModule();
		L.BeginModule("System");
		L.BeginModule("Collections");
		L.BeginModule("Generic");
		System_Collections_Generic_List_landaren_role_tWrap.Register(L);
		L.EndModule();
		L.EndModule();
		L.EndModule();
		L.EndModule();
	}
}
