// The trade panel the lobby's trade button opens (IcePcGame adds it, BindLobby makes the button), driven through its own buttons against
// stubs/IceService's market and identity endpoints; then the identity/level gates and gift limits
// IceTradePanel checks, and the independent-gift texts (IceManualGiftText).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The stand-in service (stubs/IceService) as a process on a free loopback port.</summary>
sealed class IceServiceProcess : IDisposable
{
	readonly Process process;
	public readonly string Url;

	public static string Find(params string[] relative)
	{
		for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string path = Path.Combine(new[] { dir.FullName }.Concat(relative).ToArray());
			if (File.Exists(path)) return path;
		}
		throw new FileNotFoundException(string.Join("/", relative));
	}

	public static ProcessStartInfo Mono(string exe, string arguments) =>
		new ProcessStartInfo(Path.DirectorySeparatorChar == '/' ? "mono" : exe, (Path.DirectorySeparatorChar == '/' ? "\"" + exe + "\" " : "") + arguments)
		{ WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true };

	public IceServiceProcess(string arguments, int port = 0)
	{
		if (port == 0) { var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
		Url = "http://127.0.0.1:" + port;
		var start = Mono(Find("stubs", "IceService", "bin", "Debug", "net48", "IceService.exe"), "--port " + port + " " + arguments);
		start.RedirectStandardOutput = false;
		process = Process.Start(start);
		for (var until = DateTime.UtcNow.AddSeconds(20); ; System.Threading.Thread.Sleep(100))
		{
			try { using (var web = new WebClient()) { web.DownloadString(Url + "/api/auth/status"); return; } }
			catch (WebException) { if (DateTime.UtcNow > until || process.HasExited) throw; }
		}
	}

	public void Dispose() { try { process.Kill(); } catch { } process.Dispose(); }
}

[Collection("IcePcShell")]
public class TradeTests : IDisposable
{
	const string Password = "Trade-12345";
	[Serializable] class Begin { public string operation, payload; }
	[Serializable] class Login { public string action, identifier, password; }
	[Serializable] class Async { public bool pending, stale; public int id; public string response; }

	readonly string savedUrl = PlayerPrefs.GetString("IceAccountServerUrl", null), savedPin = PlayerPrefs.GetString("IceAccountServerFingerprint", "");
	IceServiceProcess service;
	IceTradePanel panel;
	string openedUrl;

	void Start(string arguments)
	{
		service = new IceServiceProcess(arguments);
		typeof(IcePcGame).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		typeof(IcePcSecurity).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		IcePcAccountStore.Execute("session_reset", "{}");
		Assert.True(IcePcAccountStore.ConfigureService(service.Url, "", out string error), error);
		Frames(3);
		Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
		panel = GameObject.Find("IcePcGame").GetComponent<IceTradePanel>();
		Application.logMessageReceived += Opened;
	}

	void Opened(string message, string stack, LogType type) { if (message.StartsWith("Application.OpenURL: ")) openedUrl = message.Substring(21); }

	public void Dispose()
	{
		Application.logMessageReceived -= Opened;
		if (panel != null && IceTradePanel.IsOpen) { Click("CloseMarket"); Frames(1); }
		IcePcAccountStore.Execute("session_reset", "{}");
		Frames(1);
		// The shell goes back to Login, where a fresh start finds it (other shell tests begin there).
		IcePcGame.BeginSessionRevoked(""); IcePcGame.EndSessionRevoked();
		if (savedUrl == null) { PlayerPrefs.DeleteKey("IceAccountServerUrl"); PlayerPrefs.DeleteKey("IceAccountServerFingerprint"); PlayerPrefs.Save(); }
		else IcePcAccountStore.ConfigureService(savedUrl, savedPin, out string _);
		service?.Dispose();
	}

	static void Frames(int count)
	{
		var frame = typeof(PlayerLoop).GetMethod("Frame", BindingFlags.Static | BindingFlags.NonPublic);
		for (int i = 0; i < count; i++) { System.Threading.Thread.Sleep(5); frame.Invoke(null, null); }
	}

	object Field(string name) => typeof(IceTradePanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
	IceTradePanel.State State => (IceTradePanel.State)Field("state");
	/// <summary>The diamond balance the panel shows and checks prices against.</summary>
	long Diamonds => (long)typeof(IceTradePanel).GetProperty("Diamonds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);

	/// <summary>Frames until the panel has no market or identity request in flight.</summary>
	void Settle()
	{
		for (var until = DateTime.UtcNow.AddSeconds(15); Field("task") != null || Field("pendingPayload") != null || Field("identityTask") != null; Frames(1))
			Assert.True(DateTime.UtcNow < until, "the market did not answer");
		Frames(1);
	}

	static Button Button(string prefix) => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
		.FirstOrDefault(b => b.gameObject.activeInHierarchy && b.name.StartsWith(prefix, StringComparison.Ordinal));

	static void Click(string prefix)
	{
		var button = Button(prefix);
		Assert.True(button != null && button.interactable, prefix);
		button.onClick.Invoke();
	}

	static void Type(string field, string text) => GameObject.Find(field).GetComponent<InputField>().onValueChanged.Invoke(text);

	/// <summary>Signs in through the account store's asynchronous route, as the login screen does.</summary>
	void SignIn(string name, Action open = null)
	{
		string begin = IcePcAccountStore.Execute("async_begin", JsonUtility.ToJson(new Begin { operation = "account",
			payload = JsonUtility.ToJson(new Login { action = "login", identifier = name, password = Password }) }));
		int id = JsonUtility.FromJson<Async>(begin).id;
		Assert.True(id > 0, begin);
		for (var until = DateTime.UtcNow.AddSeconds(15); ; Frames(1))
		{
			var take = JsonUtility.FromJson<Async>(IcePcAccountStore.Execute("async_take", "{\"id\":" + id + "}"));
			if (!take.pending) { Assert.Contains("\"ok\":true", take.response); break; }
			Assert.True(DateTime.UtcNow < until, "no sign-in answer");
		}
		Assert.Equal(name, IcePcAccountStore.CurrentUsername);
		Frames(2);
		(open ?? panel.Open)();
		Settle();
		Assert.True(IceTradePanel.IsOpen);
	}

	/// <summary>The lobby's entry: BindLobby copies the hall's friend button (NGUI content, stood in by a bare hierarchy) into a trade button.</summary>
	static void LobbyTradeButton(GameObject hall)
	{
		var friend = new GameObject("friend_btn");
		friend.transform.SetParent(new GameObject("left_panel").transform, false);
		friend.transform.parent.SetParent(new GameObject("Anchor_left").transform, false);
		friend.transform.parent.parent.SetParent(hall.transform, false);
		IceTradePanel.BindLobby(hall.transform);
		IceTradePanel.BindLobby(hall.transform);
		var panel = hall.transform.Find("Anchor_left/left_panel");
		Assert.Equal(2, panel.childCount);
		var trade = panel.Find("pc_trade_btn").gameObject;
		UIEventListener.Get(trade).onClick(trade);
	}

	/// <summary>The identity gate the first trade opens, passed through the panel's verification button and the provider's page.</summary>
	void VerifyIdentity()
	{
		Click("MarketTab1"); Click("ListOrder");
		Assert.NotNull(GameObject.Find("TradeIdentityDialog"));
		openedUrl = null;
		Click("StartTradeIdentity"); Settle();
		Assert.NotNull(openedUrl);
		using (var web = new WebClient()) Assert.Contains("approved", web.DownloadString(openedUrl));
		Click("CloseTradeIdentity"); Click("MarketTab0"); Click("RefreshMarket"); Settle();
		Assert.True(IceTradePanel.IdentityEligible(State));
	}

	[Fact]
	public void PanelListsBuysAnOrderAndGiftsAFriendAgainstTheMarket()
	{
		Start("--account qatradea:" + Password + " --account qatradeb:" + Password + " --account-level 20");
		// A lists 500 of its 1000 gold for 20 diamonds.
		var hall = new GameObject("HallPanel");
		SignIn("qatradea", () => LobbyTradeButton(hall));
		UnityEngine.Object.Destroy(hall);
		VerifyIdentity();
		int sellerId = State.playerId;
		Click("MarketTab1"); Type("SellGold", "500"); Click("ListOrder"); Click("CommitTrade"); Settle();
		Assert.Equal(500, State.gold);
		Assert.Equal(500, State.wallet.frozenGold);
		Assert.NotNull(Button("CancelOrder"));

		// B finds A and asks to be friends; A accepts.
		SignIn("qatradeb");
		VerifyIdentity();
		Click("MarketTab2"); Type("FriendSearch", "qatradea"); Click("SearchFriend"); Settle();
		Click("AddFriend" + sellerId); Settle();
		SignIn("qatradea");
		Click("MarketTab2"); Click("AcceptFriend"); Settle();
		Assert.Single(State.friends);

		// B buys the order, then gifts A 50 gold.
		SignIn("qatradeb");
		Click("BuyOrder"); Click("CommitTrade"); Settle();
		Assert.Equal(1500, State.gold);
		Assert.Equal(80, Diamonds);
		Click("MarketTab2"); Click("GiftFriend" + sellerId); Click("CommitTrade"); Settle();
		Assert.Equal(1450, State.gold);
		Assert.Equal(50, State.giftSentToday);
		Click("MarketTab3");
		Assert.Equal(new[] { "gift_sent", "buy" }, State.history.Select(h => h.kind));

		// A sees the sale (price less the 5% fee) and the gift.
		SignIn("qatradea");
		Assert.Equal(550, State.gold);
		Assert.Equal(119, Diamonds);
		Assert.Equal(new[] { "gift_received", "sold", "list" }, State.history.Select(h => h.kind));
	}

	[Fact]
	public void GatesAndGiftLimitsHoldAndIndependentGiftsShowTheirText()
	{
		// Level 1 accounts: the first trade opens the level-only dialog, with no verification offered.
		Start("--account qatradelow:" + Password);
		SignIn("qatradelow");
		Assert.False(IceTradePanel.IdentityEligible(State));
		Click("MarketTab1"); Click("ListOrder");
		Assert.NotNull(GameObject.Find("TradeLevelDialog"));
		Assert.Null(Button("StartTradeIdentity"));
		Click("CloseTradeIdentity");
		Assert.Null(GameObject.Find("TradeLevelDialog"));
		// The server refuses the trade the same way; the refusal routed in from outside reopens the gate.
		Assert.Equal("{\"ok\":true}", IcePcAccountStore.Execute("trade_identity_prompt",
			"{\"ok\":false,\"code\":403,\"errorCode\":\"TRADE_LEVEL_REQUIRED\",\"requiredLevel\":20,\"tradeParty\":\"recipient\"}"));
		Assert.NotNull(GameObject.Find("TradeLevelDialog"));
		Click("CloseTradeIdentity");
		Assert.Equal("{\"ok\":false}", IcePcAccountStore.Execute("trade_identity_prompt", "{\"ok\":false,\"errorCode\":\"GIFT_LIMIT\"}"));

		// Gift rules: level 20 and an approved identity on both sides, the per-gift and daily caps,
		// the tradable gold and the friendship age.
		var s = new IceTradePanel.State {
			self = new IceTradePanel.Friend { level = 20 }, tradableGold = 800, giftRemainingToday = 600, serverTime = 10 * 3600,
			identity = new IceTradePanel.Identity { status = "approved", eligible = true, minLevel = 20, level = 20 },
			rules = new IceTradePanel.Rules { minLevel = 5, maxGift = 1000, giftingEnabled = true, friendMinHours = 2 } };
		var friend = new IceTradePanel.Friend { level = 20, tradeEligible = true, since = 8 * 3600 };
		Assert.True(IceTradePanel.CanGift(s, friend, 600));
		Assert.False(IceTradePanel.CanGift(s, friend, 601));            // today's remaining allowance
		s.giftRemainingToday = 3000;
		Assert.False(IceTradePanel.CanGift(s, friend, 801));            // more than the tradable gold
		s.rules.maxGift = 500;
		Assert.False(IceTradePanel.CanGift(s, friend, 501));            // per-gift cap
		Assert.False(IceTradePanel.CanGift(s, friend, 0));
		friend.since = 8 * 3600 + 1;
		Assert.False(IceTradePanel.CanGift(s, friend, 100));            // friends for less than 2 hours
		friend.since = 0; friend.level = 19;
		Assert.False(IceTradePanel.CanGift(s, friend, 100));            // recipient under the floor of 20 whatever the rules say
		friend.level = 20; friend.tradeEligible = false;
		Assert.False(IceTradePanel.CanGift(s, friend, 100));
		friend.tradeEligible = true; s.identity.status = "pending";
		Assert.False(IceTradePanel.CanGift(s, friend, 100));
		Assert.True(IceTradePanel.IdentityEligible(new IceTradePanel.State { self = s.self, identity = new IceTradePanel.Identity { status = "approved", eligible = true, minLevel = 20 } }));
		Assert.False(IceTradePanel.IdentityEligible(new IceTradePanel.State { self = s.self, identity = new IceTradePanel.Identity { status = "approved", eligible = true, minLevel = 25 } }));
		// A level shortfall is told before the status; the other party's refusal never shows ours.
		var approved = new IceTradePanel.Identity { status = "approved", eligible = true, minLevel = 20, level = 12 };
		Assert.Equal(IceTradePanel.RuleText("TradeIdentityLevel", 20), IceTradePanel.IdentityStatusText(approved));
		Assert.Equal(IceTradePanel.RuleText("TradeIdentitySeller"), IceTradePanel.IdentityFailureText("TRADE_IDENTITY_REQUIRED", "seller", approved));
		Assert.Equal(IceTradePanel.RuleText("TradeIdentityRecipientLevel", 30), IceTradePanel.IdentityFailureText("TRADE_LEVEL_REQUIRED", "recipient", null, 30));
		// The verification page opens only on the service's own host, with a fragment and no query.
		Assert.True(IceTradeIdentityPolicy.BrowserUrlAllowed(service.Url + "/identity/x#verify", service.Url));
		Assert.False(IceTradeIdentityPolicy.BrowserUrlAllowed("http://example.com/identity/x#verify", service.Url));
		Assert.False(IceTradeIdentityPolicy.BrowserUrlAllowed(service.Url + "/identity/x?a=1#verify", service.Url));
		Assert.False(IceTradeIdentityPolicy.BrowserUrlAllowed(service.Url + "/identity/x#", service.Url));

		// An independent gift takes the panel over with IceManualGiftText's title and reason, in the current locale.
		var gift = new IceManualGiftState { targetUid = 100002, spentGold = 50, limitGold = 300, reason = "friend_pending" };
		IceTradePanel.PresentIndependentGift(gift, JsonUtility.ToJson(State));
		Frames(1);
		Assert.True(IceTradePanel.IndependentGiftVisible);
		string[] texts = UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None).Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
		Assert.Contains(IceManualGiftText.Title, texts);
		Assert.Contains(IceManualGiftText.Reason(gift), texts);
		Assert.Contains("UID 100002     50 / 300", texts);
		Assert.Equal(IceTradePanel.RuleText("TradeGiftIdentityPending"), IceManualGiftText.Reason(new IceManualGiftState { reason = " identity_pending " }));
		Assert.NotEqual(IceManualGiftText.Reason(new IceManualGiftState { state = "completed", reason = "identity_pending" }), IceManualGiftText.Reason(new IceManualGiftState { reason = "identity_pending" }));
		IceTradePanel.EndIndependentGift();
		Frames(1);
		Assert.False(IceTradePanel.IsOpen);
	}
}
