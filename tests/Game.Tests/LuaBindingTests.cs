/*
 * Each test here drives the game's Lua layer from C#. The binding test puts C# objects into a
 * global Lua table, runs a chunk that reads and writes them through the wrapped classes, and
 * checks the effects on both sides. The word filter is checked on its own instance. The call test
 * defines Lua functions and calls them through Util.CallMethod. The last test checks that
 * LuaManager.InitStart refuses a plain Main.lua.
 */
using System.Collections.Generic;
using LuaInterface;
using Xunit;

/// <summary>
/// The Lua state the game starts (AppFacade → LuaManager → LuaBinder) reaches the wrapped
/// classes; then the word filter and the Lua call rules the panels rest on.
/// They run with the shell's tests, apart from the player-loop run whose quit destroys every object.
/// </summary>
[Collection("IcePcShell")]
public class LuaBindingTests
{
	/// <summary>
	/// Later tests reach this facade through AppFacade._instance, so this must be called first.
	/// </summary>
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
		// The Probe table has to exist before the dotted assignments below can store fields in it.
		L.DoString("Probe = {}", "Probe");
		L["Probe.player"] = player;
		L["Probe.roles"] = roles;
		L["Probe.map"] = LuaHelper.GetMapManager();
		// The chunk calls DFA._instance:search, so a filter holding only "bad" is installed first;
		// that is why "not bad" comes back as "not ***".
		DFA.m_instance = new DFA();
		DFA.m_instance.init(new[] { "bad" });
		L.DoString(@"
			Probe.missing = ''
			for _, name in ipairs({ 'DFA', 'LuaUIBehaviour', 'MapManager', 'MessageManager', 'NavUtil', 'NetworkManager',
					'PanelManager', 'Particle2D', 'UnityAdsHelper' }) do
				if _G[name] == nil then Probe.missing = Probe.missing .. name .. ' ' end
			end
			local p = Probe.player
			Probe.masked = DFA._instance:search('not bad')
			Probe.gold = p.gold
			p.gold = p.gold + 10
			p.name = 'bob'
			local fresh = landaren.player_t.New()
			fresh.level = 3
			Probe.level = fresh.level
			Probe.count = Probe.roles.Count
			Probe.same = Probe.roles[1] == Probe.roles:get_Item(1)
			local copy = System.Collections.Generic.List_landaren_role_t.New()
			copy:Add(Probe.roles[0])
			Probe.copied = copy.Count
			Probe.found = copy:Exists(function(r) return r == Probe.roles[0] end)
			Probe.map:load_nmi('field')
			Probe.open = Probe.map:can_move(100000, 100000)
			Probe.wall = Probe.map:can_move(240000, 240000)
			Probe.blend = UnityEngine.AnimationBlendMode.Additive
		", "Probe");
		Assert.Equal("", L["Probe.missing"]);
		Assert.Equal("not ***", L["Probe.masked"]);
		// The chunk read gold as 5 before adding 10; the write went through the wrapper, so the C#
		// object now holds 15.
		Assert.Equal(5L, System.Convert.ToInt64(L["Probe.gold"]));
		Assert.Equal(15, player.gold);
		Assert.Equal("bob", player.name);
		Assert.Equal(3L, System.Convert.ToInt64(L["Probe.level"]));
		Assert.Equal(2L, System.Convert.ToInt64(L["Probe.count"]));
		Assert.Equal(true, L["Probe.same"]);
		Assert.Equal(1L, System.Convert.ToInt64(L["Probe.copied"]));
		Assert.Equal(true, L["Probe.found"]);
		// The point 100000, 100000 is open ground on the field map; 240000, 240000 lies inside its
		// central block.
		Assert.Equal(true, L["Probe.open"]);
		Assert.Equal(false, L["Probe.wall"]);
		Assert.Equal(UnityEngine.AnimationBlendMode.Additive, L["Probe.blend"]);
	}

	[Fact]
	public void WordFilterMasksTheLongestListedWordsInAnyCase()
	{
		Assert.True(new DFA().init() > 0, "the shipped word list loads");
		var dfa = new DFA();
		// Five entries give 3: the empty string and the repeated "ab" add nothing, leaving ab, abc
		// and x.
		Assert.Equal(3, dfa.init(new[] { "ab", " abc ", "", "ab", "x" }));
		// Matching ignores case and takes the longest word, so "ABC" becomes *** and the trailing
		// "ab" becomes **.
		Assert.Equal("***d**", dfa.search("ABCdab"));
		Assert.Equal("*y*", dfa.search("xyx"));
		Assert.Equal("clean", dfa.search("clean"));
		Assert.True(dfa.fei_fa("zzAbz"));
		// The space breaks "a b", so no listed word is found in it.
		Assert.False(dfa.fei_fa("a b"));
		Assert.False(dfa.fei_fa(""));
		Assert.Null(dfa.search(null));
	}

	[Fact]
	public void CallMethodReachesDefinedLuaFunctionsOnlyAndLuaErrorsSurface()
	{
		Lua();
		// The chunk defines the ProbeCalls global; disposing the returned table leaves that global
		// in place.
		using (AppFacade._instance.LuaManager.GetLuaTable("ProbeCalls = {} function ProbeCalls.Add(a, b) return a + b, 'ok' end function ProbeCalls.Fail() error('boom') end", "ProbeCalls")) { }
		object[] sum = Util.CallMethod("ProbeCalls", "Add", 2, 3);
		Assert.Equal(5L, System.Convert.ToInt64(sum[0]));
		Assert.Equal("ok", sum[1]);
		// A function missing from the table gives null rather than an exception.
		Assert.Null(Util.CallMethod("ProbeCalls", "Missing"));
		Assert.Null(Util.CallMethod("OfflineBootstrap", "GetSelectedRole"));
		// A Lua error() reaches C# as a LuaException that carries its message.
		Assert.Contains("boom", Assert.Throws<LuaException>(() => Util.CallMethod("ProbeCalls", "Fail")).Message);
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
			// The whole IceLocalLua folder is removed so later runs never meet the plain file.
			System.IO.Directory.Delete(System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, "IceLocalLua"), true);
		}
	}
}
