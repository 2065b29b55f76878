using System.Collections.Generic;
using LuaInterface;
using Xunit;

/// <summary>
/// G17: the Lua state the game starts (AppFacade → LuaManager → LuaBinder) reaches the wrapped
/// classes; then the word filter and the Lua call rules the panels rest on.
/// They run with the shell's tests, apart from the player-loop run whose quit destroys every object.
/// </summary>
[Collection("IcePcShell")]
public class LuaBindingTests
{
	static LuaState Lua()
	{
		return AppFacade.StartUp().LuaManager.LuaState;
	}

	[Fact]
	public void LuaChunkReachesTheWrappedClasses()
	{
		LuaState L = Lua();
		var player = new landaren.player_t { name = "ann", gold = 5 };
		var roles = new List<landaren.role_t> { new landaren.role_t(), new landaren.role_t() };
		L.DoString("G17 = {}", "G17");
		L["G17.player"] = player;
		L["G17.roles"] = roles;
		L["G17.map"] = LuaHelper.GetMapManager();
		DFA.m_instance = new DFA();
		DFA.m_instance.init(new[] { "bad" });
		L.DoString(@"
			G17.missing = ''
			for _, name in ipairs({ 'DFA', 'LuaUIBehaviour', 'MapManager', 'MessageManager', 'NavUtil', 'NetworkManager',
					'PanelManager', 'Particle2D', 'UnityAdsHelper' }) do
				if _G[name] == nil then G17.missing = G17.missing .. name .. ' ' end
			end
			local p = G17.player
			G17.masked = DFA._instance:search('not bad')
			G17.gold = p.gold
			p.gold = p.gold + 10
			p.name = 'bob'
			local fresh = landaren.player_t.New()
			fresh.level = 3
			G17.level = fresh.level
			G17.count = G17.roles.Count
			G17.same = G17.roles[1] == G17.roles:get_Item(1)
			local copy = System.Collections.Generic.List_landaren_role_t.New()
			copy:Add(G17.roles[0])
			G17.copied = copy.Count
			G17.found = copy:Exists(function(r) return r == G17.roles[0] end)
			G17.map:load_nmi('field')
			G17.open = G17.map:can_move(100000, 100000)
			G17.wall = G17.map:can_move(240000, 240000)
			G17.blend = UnityEngine.AnimationBlendMode.Additive
		", "G17");
		Assert.Equal("", L["G17.missing"]);
		Assert.Equal("not ***", L["G17.masked"]);
		Assert.Equal(5L, System.Convert.ToInt64(L["G17.gold"]));
		Assert.Equal(15, player.gold);
		Assert.Equal("bob", player.name);
		Assert.Equal(3L, System.Convert.ToInt64(L["G17.level"]));
		Assert.Equal(2L, System.Convert.ToInt64(L["G17.count"]));
		Assert.Equal(true, L["G17.same"]);
		Assert.Equal(1L, System.Convert.ToInt64(L["G17.copied"]));
		Assert.Equal(true, L["G17.found"]);
		Assert.Equal(true, L["G17.open"]);
		Assert.Equal(false, L["G17.wall"]);
		Assert.Equal(UnityEngine.AnimationBlendMode.Additive, L["G17.blend"]);
	}

	[Fact]
	public void WordFilterMasksTheLongestListedWordsInAnyCase()
	{
		Assert.True(new DFA().init() > 0, "the shipped word list loads");
		var dfa = new DFA();
		Assert.Equal(3, dfa.init(new[] { "ab", " abc ", "", "ab", "x" }));
		Assert.Equal("***d**", dfa.search("ABCdab"));
		Assert.Equal("*y*", dfa.search("xyx"));
		Assert.Equal("clean", dfa.search("clean"));
		Assert.True(dfa.fei_fa("zzAbz"));
		Assert.False(dfa.fei_fa("a b"));
		Assert.False(dfa.fei_fa(""));
		Assert.Null(dfa.search(null));
	}

	[Fact]
	public void CallMethodReachesDefinedLuaFunctionsOnlyAndLuaErrorsSurface()
	{
		Lua();
		using (AppFacade._instance.LuaManager.GetLuaTable("G17Calls = {} function G17Calls.Add(a, b) return a + b, 'ok' end function G17Calls.Fail() error('boom') end", "G17Calls")) { }
		object[] sum = Util.CallMethod("G17Calls", "Add", 2, 3);
		Assert.Equal(5L, System.Convert.ToInt64(sum[0]));
		Assert.Equal("ok", sum[1]);
		Assert.Null(Util.CallMethod("G17Calls", "Missing"));
		Assert.Null(Util.CallMethod("OfflineBootstrap", "GetSelectedRole"));
		Assert.Contains("boom", Assert.Throws<LuaException>(() => Util.CallMethod("G17Calls", "Fail")).Message);
	}

	[Fact]
	public void PlainLuaFilesAreNotRunOutsideTheProtectedPackage()
	{
		string dir = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, "IceLocalLua", "Game");
		System.IO.Directory.CreateDirectory(dir);
		System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "Main.lua"), "PlainMainRan = true");
		var logged = new List<string>();
		UnityEngine.Application.LogCallback log = (text, trace, type) => logged.Add(text);
		UnityEngine.Application.logMessageReceived += log;
		var go = new UnityEngine.GameObject("PlainLua");
		try
		{
			LuaManager manager = go.AddComponent<LuaManager>();
			manager.InitStart();
			Assert.Null(manager.LuaState["PlainMainRan"]);
			Assert.Contains("Protected game scripts are missing or damaged. Repair the game installation.", logged);
		}
		finally
		{
			UnityEngine.Application.logMessageReceived -= log;
			UnityEngine.Object.DestroyImmediate(go);
			System.IO.Directory.Delete(System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, "IceLocalLua"), true);
		}
	}
}
