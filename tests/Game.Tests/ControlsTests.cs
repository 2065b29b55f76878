// The PC controls in the shell's local battle (IcePcGame's round over Resources/nmi/field). There
// is no input device, so the calls the mouse and S key lead to are made: TryHandleScreenClick, MoveToWorld
// (right click), AttackTarget (left click on an enemy), StopMovement (S); then the same calls as a
// room guest, which only send commands, and the path planner's edge cases.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("IcePcShell")]
public class ControlsTests
{
	static void Frames(int count)
	{
		var frame = typeof(PlayerLoop).GetMethod("Frame", BindingFlags.Static | BindingFlags.NonPublic);
		for (int i = 0; i < count; i++) { System.Threading.Thread.Sleep(5); frame.Invoke(null, null); }
	}

	static void EnterBattle()
	{
		typeof(IcePcGame).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		Frames(3);
		if (IcePcGame.Mode != IcePcGame.PcMode.Lobby) { IcePcGame.ReturnToLobby(); Frames(1); }
		Assert.True(IcePcGame.StartMatch());
		Frames(4);
		Assert.True(IcePcGame.InBattle);
	}

	/// <summary>Leaves the shell in Login, where a fresh start finds it (other shell tests begin there).</summary>
	static void Leave() { IcePcGame.ReturnToLobby(); Frames(1); IcePcGame.BeginSessionRevoked(""); IcePcGame.EndSessionRevoked(); }

	static Vector3 Me => new Vector3(BattlePlayers.me.animal.x / 10000f, 0f, BattlePlayers.me.animal.y / 10000f);

	/// <summary>A reachable walkable point four units from the local player.</summary>
	static Vector3 NearGoal() => new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back }.Select(d => Me + d * 4f)
		.First(g => BattleGrid.can_move(Mathf.RoundToInt(g.x * 10000f), Mathf.RoundToInt(g.z * 10000f)) && IcePcControls.PathBetweenWorld(Me, g).Count > 0);

	/// <summary>An enemy of the local player, stood one unit from it where the ground is open.</summary>
	static string EnemyBeside()
	{
		var me = BattlePlayers.me.animal;
		var enemy = BattlePlayers.players_list.First(p => p.animal.camp != me.camp);
		foreach (int dx in new[] { 10000, -10000 })
			if (BattleGrid.can_move(me.x + dx, me.y) && IcePcControls.IsWorldProjectileSegmentClear(Me, Me + new Vector3(dx / 10000f, 0, 0)))
			{ enemy.animal.x = me.x + dx; enemy.animal.y = me.y; break; }
		return enemy.animal.guid;
	}

	[Fact]
	public void PlannedMoveWalksToTheGoalStopHaltsAndAttackShootsTheEnemy()
	{
		EnterBattle();
		try
		{
			Vector3 goal = NearGoal();
			Assert.True(IcePcControls.MoveToWorld(goal));
			Assert.Equal("following", IcePcControls.LastPathStatus);
			Assert.Equal(goal.x, IcePcControls.PathPoints.Last().x, 3);
			Assert.Equal(goal.z, IcePcControls.PathPoints.Last().z, 3);
			for (var until = DateTime.UtcNow.AddSeconds(10); IcePcControls.LastPathStatus == "following" && DateTime.UtcNow < until; ) Frames(1);
			Assert.Equal("arrived", IcePcControls.LastPathStatus);
			Assert.True((Me - goal).magnitude < 0.2f, "stopped at " + Me);

			// A right click on the ground goes through the battle camera to the same planner (the
			// scene's camera is content: one over the field stands in).
			var eye = new GameObject("BattleCamera") { tag = "MainCamera" };
			eye.AddComponent<Camera>();
			eye.transform.position = Me + new Vector3(0f, 18f, -9f);
			eye.transform.rotation = Quaternion.LookRotation(Me - eye.transform.position);
			Vector3 clicked = NearGoal();
			Vector3 screen = Camera.main.WorldToScreenPoint(clicked);
			Assert.True(IcePcControls.TryHandleScreenClick(new Vector2(screen.x, screen.y), 1));
			UnityEngine.Object.Destroy(eye);
			Assert.Equal(clicked.x, IcePcControls.RequestedDestination.x, 1);
			Assert.Equal(clicked.z, IcePcControls.RequestedDestination.z, 1);
			// S stops a move under way: the unit halts where it is.
			Assert.True(IcePcControls.MoveToWorld(NearGoal()));
			Frames(20);
			IcePcControls.StopMovement();
			Assert.Equal("stopped", IcePcControls.LastPathStatus);
			Assert.False(IcePcControls.IsMoving);
			Frames(10);
			Assert.False(BattlePlayers.me.animal.is_move);

			// A click on an enemy in reach: the chase begins and the basic attack goes off at once.
			string enemy = EnemyBeside();
			Assert.True(IcePcControls.AttackTarget(enemy));
			Assert.Equal(enemy, IcePcControls.AttackTargetGuid);
			Assert.Equal("chasing", IcePcControls.LastPathStatus);
			Assert.True(IcePcSkillKit.BasicCooldownRemaining > 0f);
			// Oneself and unknown units are not targets.
			Assert.False(IcePcControls.AttackTarget(BattlePlayers.me.animal.guid));
			Assert.False(IcePcControls.AttackTarget("no-such-unit"));
		}
		finally { IcePcControls.StopMovement(); Leave(); }
	}

	[Serializable] class Envelope { public bool ok; public string room, match, extraction; }

	[Fact]
	public void GuestSendsMoveStopAndAttackAsCommandsAndPlansNothing()
	{
		EnterBattle();
		var queue = (IList)typeof(IcePartyClient).GetField("roomWork", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		try
		{
			string enemy = EnemyBeside();
			var me = BattlePlayers.me.animal;
			IcePartyClient.AcceptMatchReply(JsonUtility.ToJson(new Envelope { ok = true, match = "{}", extraction = "{}",
				room = JsonUtility.ToJson(new IcePartyClient.RoomState { id = "controls", phase = "active", simulationOwner = "client", hostPlayerId = 11, selfPlayerId = 12, selfGuid = me.guid,
					members = new[] { 11, 12 }.Select(v => new IcePartyClient.Member { playerId = v, guid = v == 12 ? me.guid : "11", status = "active" }).ToArray() }) }));
			Assert.True(IcePartyGame.Guest);
			int requests = IcePcControls.PathRequestCount;
			queue.Clear();
			Assert.True(IcePcControls.MoveToWorld(new Vector3(12.5f, 0f, 30f)));
			IcePcControls.StopMovement();
			Assert.True(IcePcControls.AttackTarget(enemy));
			Assert.Equal(requests, IcePcControls.PathRequestCount);
			var sent = queue.Cast<object>().Select(v => (string)v.GetType().GetField("payload").GetValue(v)).ToArray();
			Assert.Equal(3, sent.Length);
			Assert.Contains("\"kind\":\"move\"", sent[0]);
			Assert.Contains("\"x\":12.5,\"y\":30.0", sent[0]);
			Assert.Contains("\"kind\":\"stop\"", sent[1]);
			Assert.Contains("\"kind\":\"attack\"", sent[2]);
			Assert.Contains("\"targetId\":\"" + enemy + "\"", sent[2]);
		}
		finally { IcePartyClient.ClearCompletedRoom(); queue.Clear(); Leave(); }
	}

	[Fact]
	public void PlannerRefusesBadInputSnapsOffMapGoalsAndControlsWaitForTheBattle()
	{
		EnterBattle();
		try
		{
			// Not a number: no path, and a move keeps the previous status.
			Assert.Empty(IcePcControls.PathBetweenWorld(Me, new Vector3(float.NaN, 0f, 3f)));
			string status = IcePcControls.LastPathStatus;
			Assert.False(IcePcControls.MoveToWorld(new Vector3(float.PositiveInfinity, 0f, 3f)));
			Assert.Equal(status, IcePcControls.LastPathStatus);
			// A goal off the map snaps just inside its edge, up to 4 units out; farther out is refused.
			Assert.Empty(IcePcControls.PathBetweenWorld(new Vector3(10f, 0f, 10f), new Vector3(-4.5f, 0f, 10f)));
			var snapped = IcePcControls.PathBetweenWorld(new Vector3(10f, 0f, 10f), new Vector3(-3f, 0f, 10f));
			Assert.NotEmpty(snapped);
			Assert.InRange(snapped.Last().x, 0f, 0.05f);
			// Projectiles do not cross the block; over-long segments are refused outright.
			Assert.False(IcePcControls.IsWorldProjectileSegmentClear(new Vector3(10f, 0f, 24f), new Vector3(40f, 0f, 24f)));
			Assert.True(IcePcControls.IsWorldProjectileSegmentClear(new Vector3(10f, 0f, 4f), new Vector3(40f, 0f, 4f)));
			Assert.False(IcePcControls.IsWorldSegmentWalkable(new Vector3(0f, 0f, 1f), new Vector3(300f, 0f, 1f)));
			// Only the left and right buttons act.
			Assert.False(IcePcControls.TryHandleScreenClick(new Vector2(10f, 10f), 2));
			// A dead player takes no orders.
			BattlePlayers.me.is_die = true;
			Assert.False(IcePcControls.MoveToWorld(BesideMe()));
			BattlePlayers.me.is_die = false;
		}
		finally { IcePcGame.ReturnToLobby(); Frames(1); }
		// Outside the battle nothing moves.
		Assert.False(IcePcControls.MoveToWorld(new Vector3(10f, 0f, 10f)));
		Assert.False(IcePcControls.AttackTarget("1"));
		Leave();
	}

	static Vector3 BesideMe() => Me + Vector3.right;
}
