using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Navigation over the shipped map Resources/nmi/field: a 48 x 48 unit field with an 8 x 8 block in
/// the middle (20..28 on both axes) and one bush at x 6..12, z 34..42. Coordinates are the battle's
/// fixed-point units (1/10000 of a world unit).
/// </summary>
[Collection("battle world")]
public class NavigationTests
{
	// The asset MapManager.load_nmi("field") loads, read from beside the tests (xunit's shadow copy
	// moves UnityEngine.dll away from the Resources folder that Resources.Load looks beside).
	static void LoadField()
	{
		var field = ScriptableObject.CreateInstance<navMeshInfo>();
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "nmi", "field.json")), field);
		NavUtil.Clear();
		NavUtil.InitNavTriInfoFromNavMesh(field);
	}

	static bool LegsWalkable(List<Vector3> path, Vector3 from)
	{
		for (int i = 0; i < path.Count; i++)
			if (!IcePcControls.IsWorldSegmentWalkable(i == 0 ? from : path[i - 1], path[i])) return false;
		return true;
	}

	[Fact]
	public void PathsCrossTheFieldAndBendAroundTheBlock()
	{
		LoadField();
		// IcePcControls indexes navList by triangle ID.
		Assert.Equal(Enumerable.Range(0, NavUtil.navList.Count), NavUtil.navList.Select(t => t.ID));

		// Open ground: one straight leg to the goal.
		Assert.Equal(new[] { 460000, 60000 }, NavUtil.GetPathFromNavMesh(20000, 20000, 460000, 60000));

		// Through the block: the straight line is blocked, the path turns at two of its corners.
		Assert.False(IceNpcNavigation.Clear(100000, 240000, 400000, 240000));
		List<int> around = NavUtil.GetPathFromNavMesh(100000, 240000, 400000, 240000);
		Assert.Equal(6, around.Count);
		Assert.Equal(200000, around[0]);
		Assert.Equal(new[] { 400000, 240000 }, around.Skip(4));
		int x = 100000, y = 240000;
		for (int i = 0; i < around.Count; i += 2) {
			Assert.True(IceNpcNavigation.Clear(x, y, around[i], around[i + 1]), "leg " + i / 2);
			x = around[i]; y = around[i + 1];
		}

		// The PC click-to-move planner reaches across the field the same way.
		var start = new Vector3(10f, 0f, 24f);
		List<Vector3> pc = IcePcControls.PathBetweenWorld(start, new Vector3(40f, 0f, 24f));
		Assert.NotEmpty(pc);
		Assert.Equal(40f, pc[pc.Count - 1].x, 3);
		Assert.True(LegsWalkable(pc, start));
		// A goal inside the block snaps to the nearest walkable edge.
		List<Vector3> snapped = IcePcControls.PathBetweenWorld(start, new Vector3(21f, 0f, 24f));
		Assert.NotEmpty(snapped);
		Assert.True(BattleGrid.can_move(Mathf.RoundToInt(snapped[snapped.Count - 1].x * 10000f), Mathf.RoundToInt(snapped[snapped.Count - 1].z * 10000f)));
	}

	[Fact]
	public void GridAnswersWalkabilityAtTheEdgesAndBushes()
	{
		LoadField();
		Assert.Equal(25, BattleGrid.width_);
		Assert.True(BattleGrid.can_move(0, 0));
		Assert.True(BattleGrid.can_move(480000, 480000));
		Assert.False(BattleGrid.can_move(-1, 240000));
		Assert.False(BattleGrid.can_move(480001, 240000));
		Assert.True(BattleGrid.can_move(200000, 240000));
		Assert.False(BattleGrid.can_move(200001, 240000));
		Assert.False(BattleGrid.can_effect_move(240000, 240000));
		Assert.Equal(1, BattleGrid.get_cao(90000, 380000));
		Assert.Equal(0, BattleGrid.get_cao(90000, 330000));

		NavUtil.Clear();
		Assert.False(BattleGrid.can_move(10000, 10000));
	}

	[Fact]
	public void NpcRouteFollowsOrFailsWithRetryTime()
	{
		LoadField();
		IceNpcNavigation.Reset();
		var npc = new BattleAnimalMonster(new battle_monster { guid = "npc", x = 100000, y = 240000 });
		npc.attr_value[BattleAttrType.Speed] = 24000;
		BattlePlayers.zhen = 100;
		int plans = IceNpcNavigation.TotalPlans;

		IceNpcNavigation.Goal(npc, 400000, 240000, false);
		Assert.True(IceNpcNavigation.Inspect(npc).Active);
		IceNpcNavigation.Tick(npc);
		// Heads for the block's corner (200000, 200000 or 200000, 280000), not straight east.
		Assert.True(npc.animal.is_move);
		Assert.NotEqual(0, npc.animal.r);
		// The same goal again keeps the route.
		IceNpcNavigation.Goal(npc, 400500, 240000, false);
		Assert.Equal(plans + 1, IceNpcNavigation.TotalPlans);

		// A goal inside the block cannot be reached: the route fails for 40 ticks and stops the NPC.
		IceNpcNavigation.Goal(npc, 240000, 240000, false);
		IceNpcRoute route = IceNpcNavigation.Inspect(npc);
		Assert.False(route.Active);
		Assert.True(route.Failed);
		Assert.Equal(140, route.FailedUntil);
		Assert.False(npc.animal.is_move);
		// Retrying it during the back-off plans nothing; a reachable goal clears the failure.
		IceNpcNavigation.Goal(npc, 240000, 240000, false);
		Assert.Equal(plans + 2, IceNpcNavigation.TotalPlans);
		IceNpcNavigation.Goal(npc, 100000, 60000, false);
		Assert.False(IceNpcNavigation.Inspect(npc).Failed);
	}

	static BattleAnimalPlayer Player(string guid, int camp, int x, int y)
	{
		var actor = new BattleAnimalPlayer(new battle_player { guid = guid, camp = camp, x = x, y = y, hp = 100, eyeRange = 100000 });
		BattlePlayers.CalcCao(actor);
		return actor;
	}

	[Fact]
	public void BotRulesAreDeterministicAndBounded()
	{
		// FNV-1a: the same seed on every runtime, never negative.
		Assert.Equal(597150807, IceBotRules.StableSeed("1001"));
		Assert.All(new[] { "", "bot-3", "9999999", "玩家" }, g => Assert.InRange(IceBotRules.StableSeed(g), 0, int.MaxValue));
		Assert.Equal(new[] { 0, 3, -1 }, new[] { IceBotRules.TierIndex("baseline"), IceBotRules.TierIndex("advanced"), IceBotRules.TierIndex("elite") });
		Assert.True(IceBotRules.ReactionTicks(3, 95) < IceBotRules.ReactionTicks(0, 10));
		Assert.InRange(IceBotRules.ThinkTicks(3, 95), 3, 8);
		Assert.InRange(IceBotRules.SkillChance(3, 95), 20, 90);

		// Retreat starts below 30% hp and holds until 55%.
		Assert.True(IceBotRules.KeepRetreating(false, .29, 50, false, 0));
		Assert.True(IceBotRules.KeepRetreating(true, .5, 50, false, 0));
		Assert.False(IceBotRules.KeepRetreating(true, .56, 50, false, 0));
		Assert.True(IceBotRules.KeepRetreating(false, 1, 0, true, 0));
		Assert.Equal(7, IceBotRules.ReconciledRemaining(10, 5, 2));
		Assert.Equal(0, IceBotRules.ReconciledRemaining(1, 9, 0));
		// Bots perceive enemies in the open, not through the block, not in a bush from outside it,
		// and never teammates.
		LoadField();
		BattleAnimalPlayer observer = Player("watcher", 1, 190000, 240000);
		Assert.True(IceBotTactics.CanPerceive(observer, Player("rival", 2, 190000, 300000)));
		Assert.False(IceBotTactics.CanPerceive(observer, Player("behind", 2, 290000, 240000)));
		Assert.False(IceBotTactics.CanPerceive(observer, Player("ally", 1, 190000, 300000)));
		BattleAnimalPlayer hidden = Player("hidden", 2, 90000, 380000);
		Assert.Equal(1, hidden.cao);
		Assert.False(IceBotTactics.CanPerceive(Player("outside", 1, 90000, 320000), hidden));
		Assert.True(IceBotTactics.CanPerceive(Player("inside", 1, 110000, 400000), hidden));

		var bag = new IceBotRules.Budget(0) { Ammo = 3, Medicines = 1 };
		bag.Configure(IcePcSkillKit.BasicSkillId, 1, 2);
		Assert.True(bag.Spend(IcePcSkillKit.BasicSkillId, 1, 0, true));
		Assert.True(bag.Spend(IcePcSkillKit.BasicSkillId, 1, 0, true));
		// Two uses wear the weapon's last point: it can no longer fire in extraction mode.
		Assert.False(bag.CanSpend(IcePcSkillKit.BasicSkillId, 1, 0, true));
		Assert.Equal(new[] { 1, 2, 2 }, new[] { bag.Ammo, bag.Shots, bag.AmmoSpent });
		bag.RecordDamage(10);
		bag.RecordDamage(25);
		bag.RecordDamage(30);
		Assert.Equal(2, bag.Hits);
		Assert.True(bag.CompleteHeal(40));
		Assert.False(bag.CompleteHeal(41));
		Assert.Equal(340, bag.NextHealTick);
	}
}
