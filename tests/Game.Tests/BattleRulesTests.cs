/*
 * These tests drive the battle world's static state (BattlePlayers, Battle, NavUtil, BattleGrid)
 * directly. Units join through the same OP_JOIN message a client sends, the world advances one
 * BattlePlayers.Tick at a time, and the tests assert on positions, hp, counters and the effect and
 * item tables. Every test calls Begin first, because all of this state is shared and survives
 * between tests. The "battle world" collection keeps xUnit from running these tests in parallel
 * against that shared state. The last test takes a host snapshot through IcePartyWorld, clears the
 * world and rebuilds it from that snapshot alone.
 */
using System;
using System.Linq;
using BattleDB;
using protocol.game;
using Xunit;

// The battle rules the raid, bot and party jobs rest on, driven through BattlePlayers the way
// IcePcControls, IceBotTactics and IcePartyGame drive it, and the host frame IcePartyWorld captures.
[Collection("battle world")]
public class BattleRulesTests
{
	/// <summary>
	/// Two ticks of an eastward move therefore put a unit exactly 2000 units further along x, which
	/// is what the move test checks.
	/// </summary>
	const int Step = 1000; // speed 24000 / 1.2 / 20 per tick for the 1001 role

	/// <summary>
	/// Clears the nav data before loading the field mesh and empties the player tables, so nothing
	/// carries over from an earlier test; seed and seed_add are reset to the same values every
	/// time.
	/// </summary>
	static void Begin()
	{
		// The shipped open field: 48 x 48 units with a block at 20..28 on both axes.
		NavUtil.Clear();
		NavUtil.InitNavTriInfoFromNavMesh(UnityEngine.Resources.Load<navMeshInfo>("nmi/field"));
		BattlePlayers.Clear();
		Battle.turnTime = 8;
		BattlePlayers.seed = 11; BattlePlayers.seed_add = 3;
		BattlePlayers.battle_guid = "test";
		// No field spawn: only the units and items a test lays exist.
		BattlePlayers.init_item = true;
		BattlePlayers.start = true;
	}

	/// <summary>A point with walkable, projectile-clear ground for reach along +x.</summary>
	static int[] OpenGround(int reach)
	{
		// Tries up to 500 random walkable points before giving up with an exception.
		for (int attempt = 0; attempt < 500; attempt++)
		{
			int[] p = BattleOperation.get_avilialbe_xy();
			bool open = true;
			// Probes every 500 units from the point out to reach, so a reach of 30000 takes 61
			// probes; each probe must be both walkable and clear for effects, and the loop stops
			// at the first failed probe.
			for (int d = 0; d <= reach && open; d += 500) open = BattleGrid.can_move(p[0] + d, p[1]) && BattleGrid.can_effect_move(p[0] + d, p[1]);
			if (open) return p;
		}
		throw new InvalidOperationException("the map has no open ground");
	}

	static BattleAnimalPlayer Join(string guid, int camp, int x, int y)
	{
		// The guid must be numeric because it is parsed as a ulong, while the players table is
		// keyed by the string form.
		var op = new msg_battle_op { opcode = BattlePlayers.OP_JOIN, guid = ulong.Parse(guid) };
		op.param_strings.Add("p" + guid);
		// Camp comes first and the spawn x and y sit at the tenth and eleventh positions; 1001 is
		// the role that Step is derived from.
		op.param_ints.AddRange(new[] { camp, 1001, 1, 0, 1011001, 1, 0, 0, 0, x, y, 0 });
		BattlePlayers.In(op);
		// The cast expects the join to have created a player unit under that guid.
		return (BattleAnimalPlayer)BattlePlayers.players[guid];
	}

	static void Ticks(int count) { for (int n = 0; n < count; n++) BattlePlayers.Tick(); }

	[Fact]
	public void MoveWalksEachTickStopHoldsAndWallsHold()
	{
		Begin();
		int[] p = OpenGround(30000);
		// send_move and send_stop act on BattlePlayers.me, so it has to be set before they are
		// called.
		BattlePlayers.me = Join("11", 0, p[0], p[1]);
		battle_unit me = BattlePlayers.me.animal;

		Battle.send_move(0);
		Ticks(2);
		Assert.True(me.is_move);
		Assert.Equal(p[0] + 2 * Step, me.x);
		Assert.Equal(p[1], me.y);

		// The stop turns the unit to 90 and holds it at the two-step mark through three more
		// ticks, so no movement carries on after the stop.
		Battle.send_stop(90);
		Ticks(3);
		Assert.False(me.is_move);
		Assert.Equal(90, me.r);
		Assert.Equal(p[0] + 2 * Step, me.x);

		// Walking west for 30 seconds ends against the map's edge, never off walkable ground.
		BattlePlayers.Move1(BattlePlayers.me, 180);
		// Walkability is checked on every tick, not just at the end, so even a single step onto
		// blocked ground fails the test.
		for (int n = 0; n < 600; n++)
		{
			BattlePlayers.Tick();
			Assert.True(BattleGrid.can_move(me.x, me.y));
		}
		Assert.True(me.x < p[0]);
	}

	[Fact]
	public void ReleaseTravelsHitsTheEnemyOnceSparesAlliesAndCoolsDown()
	{
		Begin();
		int[] p = OpenGround(40000);
		BattleAnimalPlayer shooter = Join("11", 0, p[0], p[1]);
		// The ally stands halfway along the projectile's path, so the snowball passes it without
		// doing damage.
		BattleAnimalPlayer ally = Join("12", 0, p[0] + 15000, p[1]);
		BattleAnimalPlayer enemy = Join("13", 1, p[0] + 30000, p[1]);
		int full = enemy.attr.max_hp();
		// The basic skill's first effect supplies the damage the enemy is expected to lose.
		t_skill_effect snowball = Config.get_t_skill_effect(Config.get_t_skill(IcePcSkillKit.BasicSkillId, 1, 0).effects[0]);

		BattlePlayers.PreRelease1(shooter, 0);
		BattlePlayers.Release1(shooter, IcePcSkillKit.BasicSkillId, enemy.animal.x, enemy.animal.y, 0);
		int release = shooter.animal.re_tid;
		Assert.True(release > 0);
		Assert.Equal(IcePcSkillKit.BasicSkillId, shooter.animal.re_id);
		// Exactly one flying effect must exist, and it has to keep a reference back to the unit
		// that released it.
		battle_effect flying = Assert.Single(BattlePlayers.effects.Values);
		Assert.Equal(shooter, flying.re_bp);

		Ticks(2);
		// After two ticks the projectile is part of the way out, beyond the shooter and short of
		// the enemy.
		Assert.True(flying.effect.x > p[0] && flying.effect.x < enemy.animal.x);
		Ticks(20);
		// The effect is removed after it hits, and the enemy loses one snowball's damage, so it
		// was hit only once.
		Assert.Empty(BattlePlayers.effects);
		Assert.Equal(full - snowball.damage, enemy.animal.hp);
		Assert.Equal(full, ally.animal.hp);
		Assert.Contains(flying.effect.tid, enemy.animal.bhit_tids);

		// The 500 ms cooldown has run out after 22 ticks; a second shot at once is refused.
		BattlePlayers.Release1(shooter, IcePcSkillKit.BasicSkillId, enemy.animal.x, enemy.animal.y, 0);
		// A new release gets a new re_tid, which is how the test tells that the release was
		// accepted.
		int second = shooter.animal.re_tid;
		Assert.NotEqual(release, second);
		// Five ticks later the cooldown is still running, so the next release is refused and
		// re_tid keeps the second shot's value.
		Ticks(5);
		BattlePlayers.Release1(shooter, IcePcSkillKit.BasicSkillId, enemy.animal.x, enemy.animal.y, 0);
		Assert.Equal(second, shooter.animal.re_tid);
		Assert.True(BattlePlayerAI.IsCd(shooter, Config.get_t_skill(IcePcSkillKit.BasicSkillId, 1, 0)));
	}

	[Fact]
	public void EmptiedHpKillsCountsTheKillAndRespawnsAtBirth()
	{
		Begin();
		int[] p = OpenGround(30000);
		BattleAnimalPlayer shooter = Join("11", 0, p[0], p[1]);
		BattleAnimalPlayer enemy = Join("13", 1, p[0] + 25000, p[1]);
		// The enemy's hp is set low so that one snowball empties it, and it is set walking so the
		// test can check that death halts it.
		enemy.set_hp(30, true);
		BattlePlayers.Move1(enemy, 90);

		BattlePlayers.Release1(shooter, IcePcSkillKit.BasicSkillId, enemy.animal.x, enemy.animal.y, 0);
		// Ticks until the enemy dies, up to 20 times, so the test does not depend on the exact
		// tick the hit lands.
		for (int n = 0; n < 20 && !enemy.is_die; n++) BattlePlayers.Tick();
		Assert.True(enemy.is_die);
		Assert.Equal(0, enemy.animal.hp);
		Assert.False(enemy.animal.is_move);
		// Death updates both sides: the victim's die count goes up, and the shooter's sha and
		// score go up.
		Assert.Equal(1, enemy.player.die);
		Assert.Equal(1, shooter.player.sha);
		Assert.Equal(1, shooter.player.score);
		Assert.False(enemy.can_do());

		// The dead neither act nor come back before RespawnTicks.
		BattlePlayers.Release1(enemy, IcePcSkillKit.BasicSkillId, p[0], p[1], 180);
		Assert.Equal(0, enemy.animal.re_tid);
		// Still dead one tick before RespawnTicks; the next tick brings it back at its birth point
		// with full hp.
		Ticks(BattlePlayers.RespawnTicks - 1);
		Assert.True(enemy.is_die);
		Ticks(1);
		Assert.False(enemy.is_die);
		Assert.Equal(enemy.attr.max_hp(), enemy.animal.hp);
		Assert.Equal(enemy.player.birth_x, enemy.animal.x);
		Assert.Equal(enemy.player.birth_y, enemy.animal.y);
	}

	[Fact]
	public void ItemsArePickedByWalkingOverThemAndSkillItemsWaitForAnEmptySlot()
	{
		Begin();
		int[] p = OpenGround(20000);
		BattleAnimalPlayer me = Join("11", 0, p[0], p[1]);
		// Hp is lowered first so the heal item's param can show up in full.
		me.set_hp(400, true);
		t_battle_item heal = Config.get_t_battle_item(1), skill = Config.get_t_battle_item(3);

		// item_num counts lying items per item type, so adding this item raises its type's count
		// to one.
		battle_item lying = BattlePlayers.add_item2(new battle_item_base { tid = 900, id = heal.id, x = p[0] + 3000, y = p[1] });
		Assert.Equal(1, BattlePlayers.item_num[heal.type]);
		// An item id with no config entry is refused with null and adds nothing to the count.
		Assert.Null(BattlePlayers.add_item2(new battle_item_base { tid = 901, id = 999, x = p[0], y = p[1] }));
		BattlePlayers.Tick();
		Assert.Equal(400 + heal.param, me.animal.hp);
		// Picking an item up records in item_follows which player took it; the item stays in the
		// table for a few more ticks before it is removed.
		Assert.Equal("11", BattlePlayers.item_follows[900]);
		Ticks(3);
		Assert.False(BattlePlayers.items.ContainsKey(900));
		Assert.Equal(0, BattlePlayers.item_num[heal.type]);
		Assert.Empty(BattlePlayers.item_speeds);

		BattlePlayers.add_item2(new battle_item_base { tid = 902, id = skill.id, x = p[0], y = p[1] });
		BattlePlayers.add_item2(new battle_item_base { tid = 903, id = skill.id, x = p[0] + 1000, y = p[1] });
		// Once the first skill item fills the skill slot, the second one stays on the ground and
		// nobody picks it up.
		Ticks(4);
		Assert.Equal(skill.param, me.player.skill_id);
		Assert.False(BattlePlayers.items.ContainsKey(902));
		Assert.True(BattlePlayers.items.ContainsKey(903));
		Assert.False(BattlePlayers.item_follows.ContainsKey(903));
	}

	[Fact]
	public void SnapshotRoundTripRebuildsUnitsEffectsAndItemsOnAGuest()
	{
		Begin();
		int[] p = OpenGround(40000);
		BattlePlayers.me = Join("11", 0, p[0], p[1]);
		BattleAnimalPlayer enemy = Join("13", 1, p[0] + 35000, p[1]);
		BattlePlayers.addmonster(new battle_monster { guid = "80000001", monster_id = 2, x = p[0], y = p[1] + 30000 }, true);
		BattlePlayers.addboss(new battle_boss { guid = "90001", x = p[0] + 20000, y = p[1] + 30000 }, true);
		// Item 700 is given a birth spot and item 701 a zhen value, so the snapshot can be checked
		// for both kinds of item.
		BattlePlayers.add_item2(new battle_item_base { tid = 700, id = 1, x = p[0] + 1, y = p[1] + 40000, birth_pos = 2 });
		BattlePlayers.add_item2(new battle_item_base { tid = 701, id = 2, x = p[0] + 2, y = p[1] + 40000, zhen = 5 });
		BattlePlayers.Release1(BattlePlayers.me, IcePcSkillKit.BasicSkillId, enemy.animal.x, enemy.animal.y, 0);
		Ticks(2);
		battle_player sent = BattlePlayers.me.player;
		// These fields are changed on the sender so the test can check that the round trip carries
		// them across.
		sent.sha = 4; sent.fashion.AddRange(new[] { 0, 0, 3 }); sent.talent_id.Add(200701); sent.talent_level.Add(2);
		int flyingX = BattlePlayers.effects.Values.Single().effect.x;

		// The host's world frame as IcePartyGame publishes it, read back as a guest decodes it.
		msg_battle_state state = IcePartyWorld.DecodeTransport(IcePartyWorld.Capture()).state;
		Assert.Equal(BattlePlayers.zhen, state.zhen);
		Assert.Equal(BattlePlayers.tid, state.tid);
		// Items laid at the start travel with their birth spot, dropped ones as bases.
		Assert.Equal(700, state.items.Single().item.tid);
		Assert.Equal(701, state.bases.Single().tid);

		// A guest rebuilds the world from the snapshot alone, as IcePartyWorld.Apply does.
		BattlePlayers.Clear();
		BattlePlayers.init_item = true; BattlePlayers.start = true;
		foreach (msg_battle_player v in state.players) BattlePlayers.addplayer(TypeTransform.toBattlePlayer(v), false);
		foreach (msg_battle_monster v in state.monsters) BattlePlayers.addmonster(TypeTransform.toBattleMonster(v), false);
		foreach (msg_battle_boss v in state.boss) BattlePlayers.addboss(TypeTransform.toBattleBoss(v), false);
		foreach (msg_battle_effect v in state.effects) BattlePlayers.add_effect2(v);
		foreach (battle_item_base v in TypeTransform.toBattleItem(state.items, state.bases)) BattlePlayers.add_item2(v);

		battle_player me = ((BattleAnimalPlayer)BattlePlayers.players["11"]).player;
		Assert.Equal(new object[] { sent.x, sent.y, sent.r, sent.hp, sent.camp, sent.name, sent.re_tid, sent.re_state, sent.re_time, sent.sha, sent.cost, unit_type.Player },
			new object[] { me.x, me.y, me.r, me.hp, me.camp, me.name, me.re_tid, me.re_state, me.re_time, me.sha, me.cost, me.type });
		Assert.Equal(sent.save_re_id, me.save_re_id);
		Assert.Equal(sent.fashion, me.fashion);
		Assert.Equal(2, BattlePlayers.players["11"].get_skill_level_add(200701));
		Assert.Equal(2, BattlePlayers.players_list.Count);

		var monster = (BattleAnimalMonster)BattlePlayers.players["80000001"];
		Assert.Same(monster, BattlePlayers.penguin_list.Single());
		// A rebuilt monster takes its skill from its penguin config and its camp from
		// TypeTransform.MonsterCamp.
		Assert.Equal(new object[] { 2, 2, Config.get_t_penguin(2).skill_id, p[0], p[1] + 30000, TypeTransform.MonsterCamp, unit_type.Monster },
			new object[] { monster.player.monster_id, monster.animal.is_ai, monster.player.skill_id, monster.player.birth_x, monster.player.birth_y, monster.animal.camp, monster.animal.type });
		var boss = (BattleAnimalBoss)BattlePlayers.players["90001"];
		Assert.Equal(Config.get_t_boss_attr(90001).skill_id, boss.player.skill_id);

		battle_effect effect = BattlePlayers.effects.Values.Single();
		Assert.Equal(flyingX, effect.effect.x);
		Assert.Same(BattlePlayers.players["11"], effect.re_bp);

		// Sorting by key puts the items in tid order; the dropped item 701 comes back as a base
		// with birth_pos 0.
		var back = BattlePlayers.items.OrderBy(v => v.Key).Select(v => v.Value.item).ToArray();
		Assert.Equal(new[] { 700, 701 }, back.Select(v => v.tid));
		Assert.Equal(new[] { 2, 0 }, back.Select(v => v.birth_pos));
		Assert.Equal(new[] { p[0] + 1, p[0] + 2 }, back.Select(v => v.x));
		Assert.Equal(5, back[1].zhen);
		Assert.Equal(1, BattlePlayers.item_num[Config.get_t_battle_item(1).type]);
	}
}
