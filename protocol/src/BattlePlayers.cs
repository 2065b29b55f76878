using System;
using System.Collections.Generic;
using System.Linq;
using BattleDB;
using protocol.game;
using UnityEngine;

/// <summary>Transforms of the battle's visuals, addressed by the ids units, effects and items keep.</summary>
public class BattleObjectPool
{
	readonly List<Transform> objects = new List<Transform>();

	public int add(Transform value) { objects.Add(value); return objects.Count - 1; }

	Transform Get(int id) { return id >= 0 && id < objects.Count ? objects[id] : null; }

	public void get_localPosition(int id, out float x, out float y, out float z)
	{
		Transform t = Get(id);
		Vector3 p = t != null ? t.localPosition : Vector3.zero;
		x = p.x; y = p.y; z = p.z;
	}

	public void set_localPosition(int id, float x, float y, float z)
	{
		Transform t = Get(id);
		if (t != null) t.localPosition = new Vector3(x, y, z);
	}

	public void set_localEulerAngles(int id, float x, float y, float z)
	{
		Transform t = Get(id);
		if (t != null) t.localEulerAngles = new Vector3(x, y, z);
	}

	public void remove(int id) { if (Get(id) != null) objects[id] = null; }
}

/// <summary>
/// The battle world. One tick (zhen) is 50 ms, 20 per second. Units join through In or the add
/// calls, move and stop by direction, release skills whose effects travel, hit and change hp; the
/// dead come back after RespawnTicks; items lie on the field and are picked up by walking over
/// them. Randomness comes from seed and seed_add only, so equal seeds give equal battles.
/// The driver calls Update every frame (or Tick per zhen) while start is set, and Clear between
/// battles.
/// </summary>
public static partial class BattlePlayers
{
	public const int OP_JOIN = 0, OP_MOVE = 1, OP_STOP = 2, OP_PRERELEASE = 3, OP_RELEASE = 4;
	/// <summary>Size of one BattleGrid cell in fixed point.</summary>
	public const int GRID = 20000;
	/// <summary>Energy scale: a release needs t_skill.cost * POWERUP energy.</summary>
	public const int POWERUP = 1;
	public const int MaxCost = 100;
	public const int RespawnTicks = 100;
	public const int PickRadius = 6000;
	/// <summary>Ground items are topped up to their table count this often.</summary>
	public const int ItemRefillTicks = 200;
	const float TickSeconds = 0.05f;

	public static BattleAnimalPlayer me;
	public static bool start;
	/// <summary>Catching up: Update runs ticks without waiting until zhen reaches max_zhen.</summary>
	public static bool jiasu;
	public static int zhen;
	public static int max_zhen;
	/// <summary>Last id handed to a release, effect or item.</summary>
	public static int tid;
	public static bool init_item;
	/// <summary>Camera distance in tenths of a world unit.</summary>
	public static int dis = 340;
	public static string battle_guid = "";
	public static int team_num;
	public static int member_num;
	public static int battle_type;
	public static int self_camp;
	public static int seed;
	public static int seed_add;
	public static readonly Dictionary<string, BattleAnimal> players = new Dictionary<string, BattleAnimal>();
	public static readonly List<BattleAnimalPlayer> players_list = new List<BattleAnimalPlayer>();
	public static readonly List<BattleAnimalMonster> penguin_list = new List<BattleAnimalMonster>();
	public static readonly Dictionary<int, battle_effect> effects = new Dictionary<int, battle_effect>();
	public static List<battle_effect> effects_list = new List<battle_effect>();
	public static bool effects_list_change;
	public static readonly Dictionary<int, battle_item> items = new Dictionary<int, battle_item>();
	/// <summary>Picked items flying to their picker, with their speed per tick.</summary>
	public static readonly Dictionary<battle_item, int> item_speeds = new Dictionary<battle_item, int>();
	/// <summary>Picked item tid to the picker's guid.</summary>
	public static readonly Dictionary<int, string> item_follows = new Dictionary<int, string>();
	/// <summary>Items on the field per t_battle_item.type.</summary>
	public static readonly Dictionary<int, int> item_num = new Dictionary<int, int>();
	public static BattleObjectPool bobjpool = new BattleObjectPool();

	static GameObject root;
	static float elapsed;

	static partial void TickAI(BattleAnimal actor);
	static partial void PlaceAtCamp(battle_player player);
	static partial void AcceptRelease(BattleAnimal actor, int id, t_skill skill, ref bool ok);
	static partial void ReleaseCooldown(BattleAnimal actor, int id, ref int cd);
	static partial void HitFactor(BattleAnimal owner, BattleAnimal victim, int skillId, ref float factor);
	static partial void Killed(BattleAnimal killer, BattleAnimal victim);
	static partial void EffectBorn(battle_effect effect);
	static partial void EffectHit(battle_effect effect, BattleAnimal target, int previousHp);
	static partial void EffectEnd(battle_effect effect);
	static partial void ActionPlayed(BattleAnimal actor, string clip, int layer, float speed);
	static partial void PlayOnModel(BattleAnimal actor, string clip, float speed);
	static partial void ItemBorn(battle_item item);
	static partial void ItemGone(battle_item item);

	/// <summary>Ends the current battle and empties every pool.</summary>
	public static void Clear()
	{
		foreach (BattleAnimal actor in players.Values) BattleGrid.del(grid_type.et_player, actor.animal.guid);
		foreach (int key in effects.Keys) BattleGrid.del(grid_type.et_effect, key);
		foreach (int key in items.Keys) BattleGrid.del(grid_type.et_item, key);
		players.Clear(); players_list.Clear(); penguin_list.Clear();
		effects.Clear(); effects_list = new List<battle_effect>(); effects_list_change = false;
		items.Clear(); item_speeds.Clear(); item_follows.Clear(); item_num.Clear();
		if (root != null) UnityEngine.Object.Destroy(root);
		root = null;
		bobjpool = new BattleObjectPool();
		me = null; start = jiasu = init_item = false;
		zhen = max_zhen = tid = 0; elapsed = 0f;
		Battle.is_end = Battle.isPause = false;
		Battle.Clear();
	}

	/// <summary>Runs the ticks due after deltaTime seconds, or catches up while jiasu, then renders.</summary>
	public static void Update(float deltaTime)
	{
		if (!start) return;
		if (jiasu)
		{
			for (int n = 0; n < 200 && zhen < max_zhen; n++) Tick();
			if (zhen >= max_zhen) jiasu = false;
			elapsed = 0f;
		}
		else
		{
			// Paused time is not owed to the battle afterwards.
			elapsed = Battle.isPause ? 0f : elapsed + Math.Max(0f, deltaTime);
			// A long stall runs at most ten ticks at once and drops the rest of the backlog.
			for (int n = 0; elapsed >= TickSeconds; n++)
			{
				if (n >= 10) { elapsed = 0f; break; }
				elapsed -= TickSeconds;
				Tick();
			}
		}
		Render();
	}

	/// <summary>One zhen of the battle.</summary>
	public static void Tick()
	{
		if (!start || Battle.isPause || Battle.is_end) return;
		Battle.Flush();
		zhen++;
		if (zhen > max_zhen) max_zhen = zhen;
		if (!init_item) InitField();
		foreach (BattleAnimal actor in players.Values.ToArray()) if (!actor.is_die) TickAI(actor);
		foreach (BattleAnimal actor in players.Values.ToArray()) TickUnit(actor);
		foreach (int key in effects.Keys.OrderBy(v => v).ToArray())
		{
			battle_effect effect;
			if (effects.TryGetValue(key, out effect)) TickEffect(effect);
		}
		TickItems();
		change_effect_list();
		if (zhen >= (int)(Battle.turnTime * 60 * 20)) Battle.is_end = true;
	}

	/// <summary>Next value of the battle's seeded random in min..max-1.</summary>
	internal static int random(int min, int max)
	{
		seed = (int)((seed * 1103515245L + 12345 + seed_add) & 0x7fffffff);
		return max <= min ? min : min + seed % (max - min);
	}

	// ---- joining ----

	/// <summary>
	/// Applies one command. Join (opcode 0) carries the name in param_strings[0] and camp, role_id,
	/// role_level, sex, avatar, cup, toukuang, region_id, is_ai, x, y, r in param_ints; move, stop and
	/// prerelease carry one int; release carries skill id, x, y, r.
	/// </summary>
	public static void In(msg_battle_op op)
	{
		if (op == null) return;
		string guid = op.guid.ToString();
		Func<int, int> value = i => i < op.param_ints.Count ? op.param_ints[i] : 0;
		if (op.opcode == OP_JOIN)
		{
			if (players.ContainsKey(guid)) return;
			addplayer(new battle_player {
				guid = guid, name = op.param_strings.Count > 0 ? op.param_strings[0] : "", camp = value(0),
				role_id = value(1), role_level = Math.Max(1, value(2)), sex = value(3), avatar = value(4),
				cup = value(5), toukuang = value(6), region_id = value(7), is_ai = value(8), x = value(9),
				y = value(10), r = value(11), level = 1
			}, false);
			return;
		}
		BattleAnimal actor;
		if (!players.TryGetValue(guid, out actor)) return;
		if (op.opcode == OP_MOVE) Move1(actor, value(0));
		else if (op.opcode == OP_STOP) Stop1(actor, value(0));
		else if (op.opcode == OP_PRERELEASE) PreRelease1(actor, value(0));
		else if (op.opcode == OP_RELEASE) Release1(actor, value(0), value(1), value(2), value(3));
	}

	/// <summary>
	/// A record that has no hp and never died is a new arrival: it gets its camp spot (or a free
	/// point), full hp and energy. A record from a host's snapshot is taken as it is.
	/// </summary>
	static bool Fresh(battle_unit unit) { return unit.hp <= 0 && unit.death_time == 0; }

	/// <summary>Adds a player; self makes it the local player (me).</summary>
	public static void addplayer(battle_player player, bool self)
	{
		if (player == null || players.ContainsKey(player.guid)) return;
		player.type = unit_type.Player;
		t_role role = Config.get_t_role(player.role_id);
		bool born = Fresh(player);
		if (born)
		{
			if (player.x == 0 && player.y == 0) PlaceAtCamp(player);
			if (player.x == 0 && player.y == 0) { int[] point = BattleOperation.get_avilialbe_xy(); player.x = point[0]; player.y = point[1]; }
			if (player.birth_x == 0 && player.birth_y == 0) { player.birth_x = player.x; player.birth_y = player.y; }
			if (player.eyeRange == 0 && role != null) player.eyeRange = role.eye;
			if (player.level == 0) player.level = 1;
			player.cost = MaxCost * POWERUP;
		}
		var actor = new BattleAnimalPlayer(player);
		if (born) player.hp = actor.attr.max_hp();
		Join(actor);
		players_list.Add(actor);
		if (self) me = actor;
	}

	/// <summary>Adds a monster; born (or a fresh record) places it at its birth point with full hp.</summary>
	public static void addmonster(battle_monster monster, bool born)
	{
		if (monster == null || players.ContainsKey(monster.guid)) return;
		monster.type = unit_type.Monster;
		monster.camp = TypeTransform.MonsterCamp;
		if (monster.monster_id == 0) monster.monster_id = monster.is_ai;
		monster.is_ai = monster.monster_id;
		t_penguin row = Config.get_t_penguin(monster.monster_id);
		if (row != null)
		{
			if (monster.role_id == 0) monster.role_id = row.role_id;
			if (monster.skill_id == 0) monster.skill_id = row.skill_id;
		}
		born = born || Fresh(monster);
		if (born)
		{
			if (monster.birth_x == 0 && monster.birth_y == 0) { monster.birth_x = monster.x; monster.birth_y = monster.y; }
			t_role role = Config.get_t_role(monster.role_id);
			if (monster.eyeRange == 0 && role != null) monster.eyeRange = role.eye;
		}
		var actor = new BattleAnimalMonster(monster);
		if (born) monster.hp = actor.attr.max_hp();
		Join(actor);
		penguin_list.Add(actor);
	}

	/// <summary>Adds a boss, whose guid is its t_boss_attr id; born (or a fresh record) gives full hp.</summary>
	public static void addboss(battle_boss boss, bool born)
	{
		if (boss == null || players.ContainsKey(boss.guid)) return;
		boss.type = unit_type.Boss;
		boss.camp = TypeTransform.MonsterCamp;
		int id;
		t_boss_attr row = int.TryParse(boss.guid, out id) ? Config.get_t_boss_attr(id) : null;
		if (row != null)
		{
			if (boss.role_id == 0) boss.role_id = row.role_id;
			if (boss.skill_id == 0) boss.skill_id = row.skill_id;
		}
		born = born || Fresh(boss);
		if (born)
		{
			boss.boss_birth_time = zhen;
			t_role role = Config.get_t_role(boss.role_id);
			if (boss.eyeRange == 0 && role != null) boss.eyeRange = role.eye;
		}
		var actor = new BattleAnimalBoss(boss);
		if (born) boss.hp = actor.attr.max_hp();
		Join(actor);
	}

	static void Join(BattleAnimal actor)
	{
		battle_unit a = actor.animal;
		players[a.guid] = actor;
		actor.is_die = a.hp <= 0;
		if (!actor.is_die) BattleGrid.add(grid_type.et_player, a.guid, a.x, a.y);
		actor.cao = BattleGrid.get_cao(a.x, a.y);
		if (root == null) root = new GameObject("BattleUnits");
		actor.posobj = new GameObject(a.guid);
		actor.posobjt = actor.posobj.transform;
		actor.posobjt.parent = root.transform;
		actor.posobjt.localPosition = new Vector3(a.x / 10000f, 0f, a.y / 10000f);
		actor.obj = new GameObject("model");
		actor.objt = actor.obj.transform;
		actor.objt.parent = actor.posobjt;
		actor.objt.localPosition = Vector3.zero;
		actor.posobjid = bobjpool.add(actor.posobjt);
		actor.objid = bobjpool.add(actor.objt);
		actor.do_scale();
		action(actor, actor.is_die ? "death" : "ready");
	}

	/// <summary>Rebuilds players_list and penguin_list from players.</summary>
	public static void change_player_list()
	{
		players_list.Clear();
		players_list.AddRange(players.Values.OfType<BattleAnimalPlayer>());
		penguin_list.Clear();
		penguin_list.AddRange(players.Values.OfType<BattleAnimalMonster>());
	}

	/// <summary>Rebuilds effects_list in tid order once effects changed.</summary>
	public static void change_effect_list()
	{
		if (!effects_list_change) return;
		effects_list = effects.OrderBy(v => v.Key).Select(v => v.Value).ToList();
		effects_list_change = false;
	}

	// ---- moving ----

	/// <summary>Walks on in direction r (degrees) from the next tick.</summary>
	public static void Move1(BattleAnimal actor, int r)
	{
		if (actor == null || actor.is_die) return;
		actor.animal.r = BattleOperation.checkr(r);
		actor.animal.is_move = true;
	}

	/// <summary>Stops, facing r.</summary>
	public static void Stop1(BattleAnimal actor, int r)
	{
		if (actor == null) return;
		actor.animal.r = BattleOperation.checkr(r);
		actor.animal.is_move = false;
	}

	/// <summary>Fixed-point distance covered per tick: speed / 1.2 / 20.</summary>
	static double Step(BattleAnimal actor) { return actor.attr.speed() / 1.2 / 20.0; }

	/// <summary>
	/// Moves toward (x, y) by at most step; a blocked step slides along one axis or stays put.
	/// Returns false when no part of the step could be taken.
	/// </summary>
	static bool StepTo(BattleAnimal actor, int r, double step)
	{
		battle_unit a = actor.animal;
		int[] next = BattleOperation.add_distance2(a.x, a.y, r, (int)Math.Round(step));
		int x = next[0], y = next[1];
		if (!BattleGrid.can_move(x, y))
		{
			if (x != a.x && BattleGrid.can_move(x, a.y)) y = a.y;
			else if (y != a.y && BattleGrid.can_move(a.x, y)) x = a.x;
			else return false;
		}
		a.x = x; a.y = y;
		return true;
	}

	static void TickUnit(BattleAnimal actor)
	{
		battle_unit a = actor.animal;
		if (actor.is_die)
		{
			if (!(actor is BattleAnimalBoss) && zhen - a.death_time >= RespawnTicks) Respawn(actor);
			return;
		}
		var player = actor as BattleAnimalPlayer;
		if (player != null && player.player.cost < MaxCost * POWERUP) player.player.cost++;
		if (a.re_state > 0)
		{
			t_skill skill = Config.get_t_skill(a.re_id, a.re_level, 0);
			int pre = skill == null ? 0 : skill.pre_time, after = skill == null ? 0 : skill.after_time;
			if (a.re_state == 1 && zhen >= a.re_time + pre) Fire(actor);
			if (a.re_state == 2 && zhen >= a.re_time + pre + after) a.re_state = 0;
		}
		if (a.is_jf)
		{
			long dx = (long)a.jf_xx - a.x, dy = (long)a.jf_yy - a.y;
			double left = Math.Sqrt(dx * dx + dy * dy);
			if (left <= 1 || !StepTo(actor, a.jf_r, Math.Min(left, Math.Max(1, a.jf_speed)))) a.is_jf = false;
		}
		else if (a.is_move && actor.can_do() && (a.re_state == 0 || a.re_id / 100000 == 1))
			StepTo(actor, a.r, Step(actor));
		BattleGrid.add(grid_type.et_player, a.guid, a.x, a.y);
		CalcCao(actor);
	}

	static void Respawn(BattleAnimal actor)
	{
		battle_unit a = actor.animal;
		if (actor is BattleAnimalPlayer p) { a.x = p.player.birth_x; a.y = p.player.birth_y; p.player.cost = MaxCost * POWERUP; }
		else if (actor is BattleAnimalMonster m) { a.x = m.player.birth_x; a.y = m.player.birth_y; m.player.attack_guid = ""; }
		a.hp = actor.attr.max_hp();
		a.is_move = a.is_jf = false;
		a.re_state = 0;
		a.bhit_tids.Clear();
		actor.is_die = false;
		BattleGrid.add(grid_type.et_player, a.guid, a.x, a.y);
		action(actor, "ready");
	}

	public static void MakeXueren(BattleAnimalPlayer actor, bool xueren, bool quiet)
	{
		if (actor == null) return;
		actor.player.is_xueren = xueren;
		actor.player.xueren_zhen = xueren ? zhen : 0;
		if (xueren) actor.player.is_move = false;
		if (!quiet) action(actor, "ready");
	}

	/// <summary>Updates which grass patch the actor stands in.</summary>
	public static void CalcCao(BattleAnimal actor)
	{
		if (actor != null) actor.cao = BattleGrid.get_cao(actor.animal.x, actor.animal.y);
	}

	// ---- releasing ----

	/// <summary>Starts charging a release; the charge time becomes the effects' pre_zhen.</summary>
	public static void PreRelease1(BattleAnimal actor, int pre)
	{
		var player = actor as BattleAnimalPlayer;
		if (player == null) return;
		player.player.re_pre = pre;
		player.player.re_pre_zhen = zhen;
	}

	/// <summary>
	/// Releases skill id toward (x, y) facing r. Refused while dead, busy, cooling down or short of
	/// energy; an accepted release takes a new re_tid, and its effects come out after the skill's
	/// windup.
	/// </summary>
	public static void Release1(BattleAnimal actor, int id, int x, int y, int r)
	{
		if (!start || actor == null || !actor.can_do() || actor.animal.re_state != 0 || actor.animal.is_xueren) return;
		battle_unit a = actor.animal;
		t_skill skill = Config.get_t_skill(id, 1, actor.get_skill_level_add(id));
		if (skill == null || BattlePlayerAI.IsCd(actor, skill)) return;
		var player = actor as BattleAnimalPlayer;
		if (player != null && player.player.cost < skill.cost * POWERUP) return;
		bool ok = true;
		AcceptRelease(actor, id, skill, ref ok);
		if (!ok) return;
		if (player != null) player.player.cost -= skill.cost * POWERUP;
		int cd = skill.cd;
		ReleaseCooldown(actor, id, ref cd);
		int index = a.save_re_id.IndexOf(id);
		// Milliseconds round up to whole ticks: 2499 ms gives 50 ticks.
		int ready = zhen + (Math.Max(0, cd) + 49) / 50;
		if (index < 0) { a.save_re_id.Add(id); a.save_re_zhen.Add(ready); }
		else a.save_re_zhen[index] = ready;
		if (skill.release_type == 1) { x = a.x; y = a.y; }
		a.re_tid = ++tid; a.re_id = id; a.re_level = skill.level; a.re_state = 1; a.re_time = zhen; a.rtime = zhen;
		a.re_x = x; a.re_y = y; a.re_r = BattleOperation.checkr(r); a.attackr = a.re_r;
		// Basic attacks (ids 1xxxxx) may be fired on the move; other skills stop the caster.
		if (id / 100000 != 1) a.is_move = false;
		action(actor, string.IsNullOrEmpty(skill.action) ? "attack01" : skill.action);
		if (skill.pre_time <= 0) Fire(actor);
	}

	static void Fire(BattleAnimal actor)
	{
		battle_unit a = actor.animal;
		a.re_state = 2;
		t_skill skill = Config.get_t_skill(a.re_id, a.re_level, 0);
		if (skill == null || skill.effects == null) return;
		var player = actor as BattleAnimalPlayer;
		int pre = player == null ? 0 : Math.Max(0, a.re_time - player.player.re_pre_zhen);
		foreach (int effect in skill.effects) add_effect(actor, effect, a.re_x, a.re_y, a.re_r, pre, skill.get_range(actor));
	}

	/// <summary>
	/// Starts effect id for owner: a projectile or dash leaves the owner along r, an area opens at
	/// (x, y) held within range of the owner.
	/// </summary>
	static void add_effect(BattleAnimal owner, int id, int x, int y, int r, int pre, int range)
	{
		t_skill_effect define = Config.get_t_skill_effect(id);
		if (define == null) return;
		battle_unit a = owner.animal;
		var m = new msg_battle_effect {
			tid = ++tid, re_tid = a.re_tid, id = id, sx = a.x, sy = a.y, x = a.x, y = a.y, xx = a.x, yy = a.y,
			r = r, re_guid = a.guid, re_ur = owner.ur(), time = zhen, camp = a.camp, pre_zhen = pre
		};
		int life = Math.Max(1, define.speed > 0 ? (define.range + define.speed - 1) / define.speed : define.time);
		if (define.type == 1 || define.type == 5)
		{
			int[] end = BattleOperation.add_distance2(a.x, a.y, r, define.range);
			m.xx = end[0]; m.yy = end[1];
			if (define.type == 5)
			{
				a.is_jf = true; a.is_move = false; a.jf_sx = a.x; a.jf_sy = a.y; a.jf_xx = end[0]; a.jf_yy = end[1];
				a.jf_speed = Math.Max(1, define.speed); a.jf_r = r;
				m.follow_guid = a.guid;
			}
		}
		else
		{
			long dx = (long)x - a.x, dy = (long)y - a.y;
			if (range > 0 && dx * dx + dy * dy > (long)range * range)
			{
				int[] held = BattleOperation.add_distance2(a.x, a.y, BattleOperation.get_r(a.x, a.y, x, y), range);
				x = held[0]; y = held[1];
			}
			m.x = m.xx = x; m.y = m.yy = y;
			life = Math.Max(1, define.time);
		}
		m.dd_time = zhen + life;
		add_effect2(m);
		if (effects.ContainsKey(m.tid)) effects[m.tid].re_bp = owner;
	}

	/// <summary>Registers an effect as sent or created; an unknown or repeated one is ignored.</summary>
	public static void add_effect2(msg_battle_effect effect)
	{
		if (effect == null || effects.ContainsKey(effect.tid) || Config.get_t_skill_effect(effect.id) == null) return;
		BattleAnimal owner;
		players.TryGetValue(effect.re_guid ?? "", out owner);
		var value = new battle_effect { effect = effect, re_bp = owner };
		effects[effect.tid] = value;
		effects_list_change = true;
		BattleGrid.add(grid_type.et_effect, effect.tid, effect.x, effect.y);
		EffectBorn(value);
	}

	static void TickEffect(battle_effect value)
	{
		msg_battle_effect m = value.effect;
		t_skill_effect define = Config.get_t_skill_effect(m.id);
		if (define == null) { EndEffect(value); return; }
		if (define.type == 1)
		{
			long dx = (long)m.xx - m.x, dy = (long)m.yy - m.y;
			double left = Math.Sqrt(dx * dx + dy * dy);
			double step = Math.Min(left, Math.Max(1, define.speed));
			int nx = m.x + (int)Math.Round(left <= 0 ? 0 : dx * step / left), ny = m.y + (int)Math.Round(left <= 0 ? 0 : dy * step / left);
			BattleAnimal target = FirstHit(value, define, m.x, m.y, nx, ny);
			if (target != null)
			{
				m.x = target.animal.x; m.y = target.animal.y;
				Hit(value, define, target);
				EndEffect(value);
				return;
			}
			if (!BattleGrid.can_effect_move(nx, ny)) { EndEffect(value); return; }
			m.x = nx; m.y = ny; m.len += (int)step;
			BattleGrid.add(grid_type.et_effect, m.tid, m.x, m.y);
			if (step >= left) EndEffect(value);
			return;
		}
		if (define.type == 5)
		{
			BattleAnimal owner = value.re_bp;
			if (owner != null) { m.x = owner.animal.x; m.y = owner.animal.y; }
			if (owner == null || !owner.animal.is_jf || zhen >= m.dd_time) EndEffect(value);
			return;
		}
		foreach (BattleAnimal target in players.Values.ToArray())
		{
			if (target.is_die || m.hit_guids.Contains(target.animal.guid)) continue;
			if ((define.type == 8) != (target.animal.camp == m.camp)) continue;
			long dx = (long)target.animal.x - m.x, dy = (long)target.animal.y - m.y;
			long reach = define.radius + target.ur();
			if (dx * dx + dy * dy > reach * reach) continue;
			if (define.type == 8)
			{
				m.hit_guids.Add(target.animal.guid);
				target.set_hp(target.animal.hp + define.damage, true);
			}
			else Hit(value, define, target);
		}
		if (zhen >= m.dd_time) EndEffect(value);
	}

	/// <summary>The living enemy nearest the start of segment (x, y)-(xx, yy) within reach of it.</summary>
	static BattleAnimal FirstHit(battle_effect value, t_skill_effect define, int x, int y, int xx, int yy)
	{
		BattleAnimal best = null;
		double bestAlong = double.MaxValue;
		double sx = xx - (double)x, sy = yy - (double)y, length = sx * sx + sy * sy;
		foreach (BattleAnimal target in players.Values)
		{
			battle_unit t = target.animal;
			if (target.is_die || t.hp <= 0 || t.camp == value.effect.camp || t.is_xueren || value.effect.hit_guids.Contains(t.guid)) continue;
			double along = length <= 0 ? 0 : Math.Max(0, Math.Min(1, ((t.x - (double)x) * sx + (t.y - (double)y) * sy) / length));
			double px = x + sx * along - t.x, py = y + sy * along - t.y;
			double reach = define.radius + target.ur();
			if (px * px + py * py <= reach * reach && along < bestAlong) { best = target; bestAlong = along; }
		}
		return best;
	}

	static void Hit(battle_effect value, t_skill_effect define, BattleAnimal target)
	{
		if (target.is_die) return;
		msg_battle_effect m = value.effect;
		m.hit_guids.Add(target.animal.guid);
		target.animal.bhit_tids.Add(m.tid);
		if (target.animal.bhit_tids.Count > 16) target.animal.bhit_tids.RemoveAt(0);
		float factor = 1f;
		HitFactor(value.re_bp, target, define.skill_id, ref factor);
		int previous = target.animal.hp;
		target.set_hp(previous - (int)Math.Round(define.damage * factor), true);
		EffectHit(value, target, previous);
		if (target is BattleAnimalMonster monster && value.re_bp != null) monster.player.attack_guid = value.re_bp.animal.guid;
		if (target.animal.hp <= 0) Kill(target, value.re_bp);
	}

	static void EndEffect(battle_effect value)
	{
		msg_battle_effect m = value.effect;
		if (!effects.Remove(m.tid)) return;
		m.state = 1;
		BattleGrid.del(grid_type.et_effect, m.tid);
		effects_list_change = true;
		EffectEnd(value);
		t_skill_effect define = Config.get_t_skill_effect(m.id);
		if (define != null && define.link_effect > 0 && value.re_bp != null && !value.re_bp.is_die)
			add_effect(value.re_bp, define.link_effect, m.x, m.y, m.r, m.pre_zhen, 0);
	}

	static void Kill(BattleAnimal victim, BattleAnimal killer)
	{
		battle_unit a = victim.animal;
		victim.is_die = true;
		a.hp = 0; a.is_move = a.is_jf = false; a.re_state = 0; a.death_time = zhen;
		BattleGrid.del(grid_type.et_player, a.guid);
		if (victim is BattleAnimalPlayer dead) { dead.player.die++; dead.player.lsha = 0; }
		if (killer is BattleAnimalPlayer winner && killer != victim)
		{
			winner.player.sha++; winner.player.lsha++;
			winner.player.max_lsha = Math.Max(winner.player.max_lsha, winner.player.lsha);
			winner.player.score++;
		}
		action(victim, "death");
		Killed(killer, victim);
	}

	// ---- items ----

	static void InitField()
	{
		init_item = true;
		int birth = 0;
		foreach (t_battle_item row in Config.t_battle_items.Values.OrderBy(v => v.id))
			for (int n = 0; n < row.num; n++) SpawnItem(row, ++birth);
		int index = 0;
		foreach (t_penguin row in Config.t_penguins.Values.OrderBy(v => v.id))
			for (int n = 0; n < row.num; n++)
			{
				int[] point = BattleOperation.get_avilialbe_xy();
				addmonster(new battle_monster { guid = (80000000 + ++index).ToString(), monster_id = row.id, x = point[0], y = point[1] }, true);
			}
	}

	static void SpawnItem(t_battle_item row, int birth)
	{
		int[] point = BattleOperation.get_avilialbe_xy();
		add_item2(new battle_item_base { tid = ++tid, id = row.id, x = point[0], y = point[1], param = row.param, zhen = zhen, birth_pos = birth });
	}

	/// <summary>Lays an item on the field; null for an unknown item id.</summary>
	public static battle_item add_item2(battle_item_base item)
	{
		t_battle_item row = item == null ? null : Config.get_t_battle_item(item.id);
		if (row == null) return null;
		battle_item value;
		if (items.TryGetValue(item.tid, out value)) { value.item = item; return value; }
		value = new battle_item { item = item };
		items[item.tid] = value;
		item_num[row.type] = (item_num.ContainsKey(row.type) ? item_num[row.type] : 0) + 1;
		BattleGrid.add(grid_type.et_item, item.tid, item.x, item.y);
		ItemBorn(value);
		return value;
	}

	static void RemoveItem(battle_item value)
	{
		int key = value.item.tid;
		if (!items.Remove(key)) return;
		item_speeds.Remove(value); item_follows.Remove(key);
		BattleGrid.del(grid_type.et_item, key);
		t_battle_item row = Config.get_t_battle_item(value.item.id);
		if (row != null && item_num.ContainsKey(row.type)) item_num[row.type] = Math.Max(0, item_num[row.type] - 1);
		ItemGone(value);
	}

	static void TickItems()
	{
		foreach (battle_item value in items.Values.ToArray())
		{
			battle_item_base item = value.item;
			string guid;
			if (item_follows.TryGetValue(item.tid, out guid))
			{
				// A picked item flies to its picker, faster each tick, and is gone on arrival.
				BattleAnimal picker;
				int speed = item_speeds.ContainsKey(value) ? item_speeds[value] : 2000;
				if (!players.TryGetValue(guid, out picker)) { RemoveItem(value); continue; }
				long dx = (long)picker.animal.x - item.x, dy = (long)picker.animal.y - item.y;
				double left = Math.Sqrt(dx * dx + dy * dy);
				if (left <= speed) { RemoveItem(value); continue; }
				item.x += (int)(dx * speed / left); item.y += (int)(dy * speed / left);
				item_speeds[value] = speed + 1000;
				continue;
			}
			foreach (BattleAnimalPlayer player in players_list)
			{
				if (player.is_die || player.animal.hp <= 0 || player.animal.is_xueren) continue;
				long dx = (long)player.animal.x - item.x, dy = (long)player.animal.y - item.y;
				long reach = PickRadius + player.ur();
				if (dx * dx + dy * dy <= reach * reach && Pick(player, value)) break;
			}
		}
		if (zhen % ItemRefillTicks != 0) return;
		foreach (t_battle_item row in Config.t_battle_items.Values.OrderBy(v => v.id))
		{
			int lying = items.Values.Count(v => v.item.id == row.id && !item_follows.ContainsKey(v.item.tid));
			for (int n = lying; n < row.num; n++) SpawnItem(row, 0);
		}
	}

	/// <summary>Applies a ground item to player; a skill item is left while one is held.</summary>
	static bool Pick(BattleAnimalPlayer player, battle_item value)
	{
		t_battle_item row = Config.get_t_battle_item(value.item.id);
		if (row == null) return false;
		battle_player p = player.player;
		if (row.type == 4 && p.skill_id != 0) return false;
		if (row.type == 1) player.set_hp(p.hp + row.param, true);
		else if (row.type == 2) p.cost = Math.Min(MaxCost * POWERUP, p.cost + row.param);
		else if (row.type == 4) { p.skill_id = row.param; p.skill_level = 1; }
		BattleGrid.del(grid_type.et_item, value.item.tid);
		item_follows[value.item.tid] = p.guid;
		item_speeds[value] = 2000;
		return true;
	}

	// ---- presentation ----

	/// <summary>
	/// Plays an animation: speed 0 means normal speed. The clip and speed are kept on the actor for
	/// the snapshot; the model plays it when it has the clip.
	/// </summary>
	public static void action(BattleAnimal actor, string name, float speed = 1f, float fade = 0f)
	{
		if (actor == null || string.IsNullOrEmpty(name)) return;
		if (speed <= 0f) speed = 1f;
		actor.action = name;
		actor.action_speed = speed;
		PlayOnModel(actor, name, speed);
		ActionPlayed(actor, name, 0, speed);
	}

	/// <summary>Puts the item visuals at their items' positions.</summary>
	public static void ItemPos()
	{
		if (bobjpool == null) return;
		foreach (battle_item value in items.Values)
			if (value.obj != null) bobjpool.set_localPosition(value.objid, value.item.x / 10000f, .1f, value.item.y / 10000f);
	}

	/// <summary>Puts every unit visual at its simulated position and facing.</summary>
	static void Render()
	{
		foreach (BattleAnimal actor in players.Values)
		{
			if (actor.posobj == null) continue;
			battle_unit a = actor.animal;
			float facing = a.re_state > 0 ? a.re_r : actor.is_fight() ? a.attackr : a.r;
			bobjpool.set_localPosition(actor.posobjid, a.x / 10000f, 0f, a.y / 10000f);
			bobjpool.set_localEulerAngles(actor.objid, 0f, 90f - facing, 0f);
		}
		foreach (battle_effect value in effects.Values)
			if (value.obj != null) bobjpool.set_localPosition(value.objid, value.effect.x / 10000f, value.objt != null ? value.objt.localPosition.y : 0f, value.effect.y / 10000f);
		ItemPos();
	}
}
