/*
 * Copies battle records (players, monsters, bosses and item bases) into protocol.game messages and
 * builds new records back from them. Every unit kind goes through toMsgBattleUnit and toBattleUnit
 * for the shared battle_unit fields and then adds its own. A unit's type is not sent; it is set by
 * whichever reverse method runs. The reverse methods rebuild the fields the messages lack:
 * monsters and bosses get MonsterCamp and a skill_id read from Config, and items are split by
 * birth_pos into two lists and merged again.
 */
using System.Collections.Generic;
using BattleDB;
using protocol.game;

/// <summary>
/// Converts battle records to the protocol.game messages and back. A record and its message carry
/// the same values, so a state survives a round trip through the wire.
/// </summary>
public static class TypeTransform
{
	/// <summary>Monsters and bosses have no camp on the wire; they fight every player camp.</summary>
	public const int MonsterCamp = -1;

	static msg_battle_unit toMsgBattleUnit(battle_unit v)
	{
		// TryParse leaves guid at 0 when the string is not a decimal ulong. So "123" is sent as
		// 123, but the empty default guid or "abc" is sent as 0 and comes back as "0".
		ulong guid;
		ulong.TryParse(v.guid, out guid);
		// type, camp and is_xueren are not among these fields. camp and is_xueren travel only in
		// msg_battle_player, so monsters and bosses come back with is_xueren false.
		var m = new msg_battle_unit {
			guid = guid, role_id = v.role_id, x = v.x, y = v.y, r = v.r, r_py = v.r_py, is_move = v.is_move,
			re_tid = v.re_tid, re_state = v.re_state, re_id = v.re_id, re_level = v.re_level, re_time = v.re_time,
			re_x = v.re_x, re_y = v.re_y, re_r = v.re_r, is_jf = v.is_jf, jf_sx = v.jf_sx, jf_sy = v.jf_sy,
			jf_xx = v.jf_xx, jf_yy = v.jf_yy, jf_speed = v.jf_speed, jf_r = v.jf_r, death_time = v.death_time,
			rtime = v.rtime, attackr = v.attackr, hp = v.hp, is_ai = v.is_ai, eyeRange = v.eyeRange,
			ai_state = v.ai_state, nextPoint_x = v.nextPoint_x, nextPoint_y = v.nextPoint_y, totalZhen = v.totalZhen
		};
		m.save_re_id.AddRange(v.save_re_id); m.save_re_zhen.AddRange(v.save_re_zhen);
		m.bhit_tids.AddRange(v.bhit_tids); m.buffs.AddRange(v.buffs); m.buffs_time.AddRange(v.buffs_time);
		return m;
	}

	/// <summary>
	/// Fills the record the caller passes and returns it as its own type, so toBattlePlayer gets a
	/// battle_player back without a cast. The record should be new: the lists are appended with
	/// AddRange, so any elements a record already holds would stay ahead of the message's.
	/// </summary>
	static T toBattleUnit<T>(msg_battle_unit m, T v, unit_type type) where T : battle_unit
	{
		v.guid = m.guid.ToString(); v.type = type; v.role_id = m.role_id; v.x = m.x; v.y = m.y; v.r = m.r;
		v.r_py = m.r_py; v.is_move = m.is_move; v.re_tid = m.re_tid; v.re_state = m.re_state; v.re_id = m.re_id;
		v.re_level = m.re_level; v.re_time = m.re_time; v.re_x = m.re_x; v.re_y = m.re_y; v.re_r = m.re_r;
		v.is_jf = m.is_jf; v.jf_sx = m.jf_sx; v.jf_sy = m.jf_sy; v.jf_xx = m.jf_xx; v.jf_yy = m.jf_yy;
		v.jf_speed = m.jf_speed; v.jf_r = m.jf_r; v.death_time = m.death_time; v.rtime = m.rtime;
		v.attackr = m.attackr; v.hp = m.hp; v.is_ai = m.is_ai; v.eyeRange = m.eyeRange; v.ai_state = m.ai_state;
		v.nextPoint_x = m.nextPoint_x; v.nextPoint_y = m.nextPoint_y; v.totalZhen = m.totalZhen;
		v.save_re_id.AddRange(m.save_re_id); v.save_re_zhen.AddRange(m.save_re_zhen);
		v.bhit_tids.AddRange(m.bhit_tids); v.buffs.AddRange(m.buffs); v.buffs_time.AddRange(m.buffs_time);
		return v;
	}

	public static msg_battle_player toMsgBattlePlayer(battle_player v)
	{
		var m = new msg_battle_player {
			unit = toMsgBattleUnit(v), name = v.name, sex = v.sex, role_level = v.role_level, camp = v.camp,
			avatar = v.avatar, cup = v.cup, toukuang = v.toukuang, region_id = v.region_id, name_color = v.name_color,
			level = v.level, exp = v.exp, score = v.score, score_level = v.score_level, talent_point = v.talent_point,
			die = v.die, sha = v.sha, lsha = v.lsha, max_lsha = v.max_lsha, skill_id = v.skill_id,
			skill_level = v.skill_level, re_pre = v.re_pre, re_pre_zhen = v.re_pre_zhen, re_pre_zhen1 = v.re_pre_zhen1,
			xueren_zhen = v.xueren_zhen, is_xueren = v.is_xueren, cost = v.cost, attack_state = v.attack_state,
			attackZhen = v.attackZhen, birth_x = v.birth_x, birth_y = v.birth_y, attack_guid = v.attack_guid
		};
		m.attr_type.AddRange(v.attr_type); m.attr_param1.AddRange(v.attr_param1);
		m.attr_param2.AddRange(v.attr_param2); m.attr_param3.AddRange(v.attr_param3);
		m.fashion.AddRange(v.fashion); m.lattr_value.AddRange(v.lattr_value);
		m.talent_id.AddRange(v.talent_id); m.talent_level.AddRange(v.talent_level);
		return m;
	}

	public static battle_player toBattlePlayer(msg_battle_player m)
	{
		// m.unit must be present, because toBattleUnit first reads m.unit.guid and a null unit
		// throws there.
		battle_player v = toBattleUnit(m.unit, new battle_player(), unit_type.Player);
		// name and attack_guid fall back to "". A message without them then still leaves the
		// record's non-null string defaults.
		v.name = m.name ?? ""; v.sex = m.sex; v.role_level = m.role_level; v.camp = m.camp; v.avatar = m.avatar;
		v.cup = m.cup; v.toukuang = m.toukuang; v.region_id = m.region_id; v.name_color = m.name_color;
		v.level = m.level; v.exp = m.exp; v.score = m.score; v.score_level = m.score_level;
		v.talent_point = m.talent_point; v.die = m.die; v.sha = m.sha; v.lsha = m.lsha; v.max_lsha = m.max_lsha;
		v.skill_id = m.skill_id; v.skill_level = m.skill_level; v.re_pre = m.re_pre; v.re_pre_zhen = m.re_pre_zhen;
		v.re_pre_zhen1 = m.re_pre_zhen1; v.xueren_zhen = m.xueren_zhen; v.is_xueren = m.is_xueren; v.cost = m.cost;
		v.attack_state = m.attack_state; v.attackZhen = m.attackZhen; v.birth_x = m.birth_x; v.birth_y = m.birth_y;
		v.attack_guid = m.attack_guid ?? "";
		v.attr_type.AddRange(m.attr_type); v.attr_param1.AddRange(m.attr_param1);
		v.attr_param2.AddRange(m.attr_param2); v.attr_param3.AddRange(m.attr_param3);
		v.fashion.AddRange(m.fashion); v.lattr_value.AddRange(m.lattr_value);
		v.talent_id.AddRange(m.talent_id); v.talent_level.AddRange(m.talent_level);
		return v;
	}

	/// <summary>A monster's is_ai is its t_penguin id, so monster_id and skill_id come from it.</summary>
	public static msg_battle_monster toMsgBattleMonster(battle_monster v)
	{
		// The message holds no camp, monster_id or skill_id; toBattleMonster restores all three.
		return new msg_battle_monster { unit = toMsgBattleUnit(v), birth_x = v.birth_x, birth_y = v.birth_y, attack_guid = v.attack_guid };
	}

	public static battle_monster toBattleMonster(msg_battle_monster m)
	{
		battle_monster v = toBattleUnit(m.unit, new battle_monster(), unit_type.Monster);
		v.camp = MonsterCamp; v.birth_x = m.birth_x; v.birth_y = m.birth_y; v.attack_guid = m.attack_guid ?? "";
		// monster_id comes from is_ai, which toBattleUnit has just copied from the message, so
		// this line must stay after that call. Example: is_ai 12 gives monster_id 12 and the skill
		// of t_penguin row 12. With no row, as for is_ai 0, the skill is 0.
		v.monster_id = v.is_ai;
		t_penguin row = Config.get_t_penguin(v.monster_id);
		v.skill_id = row == null ? 0 : row.skill_id;
		return v;
	}

	/// <summary>A boss's guid is its t_boss_attr id.</summary>
	public static msg_battle_boss toMsgBattleBoss(battle_boss v)
	{
		return new msg_battle_boss { unit = toMsgBattleUnit(v), attack_state = v.attack_state, attackZhen = v.attackZhen, boss_birth_time = v.boss_birth_time };
	}

	public static battle_boss toBattleBoss(msg_battle_boss m)
	{
		battle_boss v = toBattleUnit(m.unit, new battle_boss(), unit_type.Boss);
		v.camp = MonsterCamp; v.attack_state = m.attack_state; v.attackZhen = m.attackZhen; v.boss_birth_time = m.boss_birth_time;
		// The guid is read from the message because the record holds only its string form. The
		// bound keeps the cast in range: a guid of 3000000000 exceeds 2147483647, so no row is
		// looked up and skill_id becomes 0 rather than using a wrapped id.
		t_boss_attr row = m.unit.guid <= int.MaxValue ? Config.get_t_boss_attr((int)m.unit.guid) : null;
		v.skill_id = row == null ? 0 : row.skill_id;
		return v;
	}

	/// <summary>Items laid at the start (birth_pos above 0) travel as msg_battle_item, the rest as bases.</summary>
	public static void toBattleItem(List<battle_item_base> values, out List<msg_battle_item> items, out List<msg_battle_item_base> bases)
	{
		items = new List<msg_battle_item>();
		bases = new List<msg_battle_item_base>();
		foreach (battle_item_base v in values)
		{
			var m = new msg_battle_item_base { tid = v.tid, id = v.id, x = v.x, y = v.y, param = v.param, zhen = v.zhen };
			// A birth_pos above 0 sends the item with its position; a birth_pos of 0 or below
			// makes it a base. Example: birth_pos 3 travels as 3, while birth_pos -1 travels as a
			// base and returns as 0.
			if (v.birth_pos > 0) items.Add(new msg_battle_item { item = m, birth_pos = v.birth_pos });
			else bases.Add(m);
		}
	}

	public static List<battle_item_base> toBattleItem(List<msg_battle_item> items, List<msg_battle_item_base> bases)
	{
		var values = new List<battle_item_base>();
		// All items come back before all bases, so records sent as [base A, item B] return as [B,
		// A]. An entry whose item is null is dropped.
		foreach (msg_battle_item item in items) if (item.item != null) values.Add(toBattleItem(item.item, item.birth_pos));
		foreach (msg_battle_item_base item in bases) values.Add(toBattleItem(item, 0));
		return values;
	}

	static battle_item_base toBattleItem(msg_battle_item_base m, int birth_pos)
	{
		return new battle_item_base { tid = m.tid, id = m.id, x = m.x, y = m.y, param = m.param, zhen = m.zhen, birth_pos = birth_pos };
	}
}
